/*
 * Converts between street addresses and coordinates by calling a JSON geocoding web service.
 * AddressToLocation sends an address and returns a LatitudeLongitude, and LocationToAddress sends
 * a coordinate pair and fills an AddressClass. Both run the same three stages (download, parse and
 * check the status, then read the first result), and each stage returns null on any exception or
 * unwanted answer instead of throwing. LocationToAddress relies on GetItem to pick out single
 * address components by type. The base URL and key are instance fields shared by both requests.
 */
using System.Globalization;
using System.Net;
using System.Web;
using Newtonsoft.Json.Linq;

namespace GeoLocation
{
    public class GeoLocation
    {
        private string Key = "put your own api key here";
        public string Url = "https://maps.googleapis.com/maps/api/geocode/json";

        public LatitudeLongitude AddressToLocation(string strAddress)
        {
            using WebClient client = new WebClient();
            client.Headers["User-Agent"] = "Mozilla/4.0 (Compatible; Windows NT 5.1; MSIE 6.0)";

            string strReturn = "";

            try
            {
                // Encoding keeps spaces, commas and ampersands in the address from breaking the
                // query string, so "10 Main St, Springfield" is sent as
                // "10+Main+St%2c+Springfield".
                strAddress = HttpUtility.UrlEncode(strAddress);
                string strURL = Url + "?key=" + Key + "&address=" + strAddress;
                strReturn = client.DownloadString(strURL);
                if(strReturn == null || strReturn == "")
                {
                    return null;
                }
            }
            catch
            {
                return null;
            }

            JObject json;
            try
            {
                json = JObject.Parse(strReturn);
                // Any status other than "OK", including an answer with no matches, yields null; a
                // response without a status field throws and is also turned into null.
                if(json["status"].ToString() != "OK")
                {
                    return null;
                }
            }
            catch
            {
                return null;
            }

            try
            {
                // Only the first result is read, and only these two location types are accepted,
                // so a match with any other location type returns null even though it carries
                // coordinates.
                string strGeometryType = json["results"][0]["geometry"]["location_type"].ToString();
                if (strGeometryType != "ROOFTOP" && strGeometryType != "RANGE_INTERPOLATED")
                {
                    return null;
                }
                return new LatitudeLongitude()
                {
                    Latitude = json["results"][0]["geometry"]["location"]["lat"].ToObject<double>(),
                    Longitude = json["results"][0]["geometry"]["location"]["lng"].ToObject<double>()
                };
            }
            catch
            {
                return null;
            }
        }

        public AddressClass LocationToAddress(double dblLatitude, double dblLongitude)
        {
            using WebClient client = new WebClient();
            client.Headers["User-Agent"] = "Mozilla/4.0 (Compatible; Windows NT 5.1; MSIE 6.0)";

            string strReturn = "";

            try
            { 
                // InvariantCulture forces '.' as the decimal separator, so 51.5 and -0.12 become
                // "latlng=51.5,-0.12" even where the current culture would write "51,5".
                string strURL = Url + "?latlng=" + dblLatitude.ToString(CultureInfo.InvariantCulture) + "," + dblLongitude.ToString(CultureInfo.InvariantCulture) + "&key=" + Key;
                strReturn = client.DownloadString(strURL);
                if (strReturn == null || strReturn == "")
                {
                    return null;
                }
            }
            catch
            {
                return null;
            }

            JObject json;
            try
            {
                json = JObject.Parse(strReturn);
                if(json == null)
                {
                    return null;
                }

                if (json["status"].ToString() != "OK")
                {
                    return null;
                }
            }
            catch
            {
                return null;
            }

            AddressClass ac = new AddressClass();

            ac.StreetNumber = GetItem(json, "street_number");
            ac.StreetName = GetItem(json, "route");
            ac.City = GetItem(json, "locality");
            ac.State = GetItem(json, "administrative_area_level_1");
            ac.Country = GetItem(json, "country");
            ac.PostalCode = GetItem(json, "postal_code");

            // A result without a country component counts as no usable address; GetItem reports a
            // missing component as "" rather than null.
            if (ac.Country == "")
            {
                return null;
            }

            try
            {
                // A missing formatted_address does not reject the result; StreetAddress is left
                // empty instead.
                ac.StreetAddress = json["results"][0]["formatted_address"].ToString();
            }
            catch
            {
                ac.StreetAddress = "";
            }

            return ac;
        }

        /// <summary>
        /// Walks the first result's address_components in order and returns the long_name of the
        /// first component whose first listed type equals strItem, so a component listing strItem
        /// only as a later type is not matched. The loop ends when the index runs past the array,
        /// which throws and yields "".
        /// </summary>
        private string GetItem(JObject json, string strItem)
        {
            int i = 0;
            string strItemType;

            while(true)
            {
                try
                {
                    strItemType = json["results"][0]["address_components"][i]["types"][0].ToString();

                }
                catch
                {
                    return "";
                }

                if(strItemType == strItem)
                {
                    return json["results"][0]["address_components"][i]["long_name"].ToString();
                }

                i++;
            }

        }
    }

    /// <summary>
    /// Fields whose component was not found hold ""; Country is never empty in an instance returned
    /// by LocationToAddress.
    /// </summary>
    public class AddressClass
    {
        public string StreetAddress;
        public string StreetNumber;
        public string StreetName;
        public string City;
        public string State;
        public string Country;
        public string PostalCode;
    }

    public class LatitudeLongitude
    {
        public double Latitude;
        public double Longitude;
    }
}
