// A stand-in for Google's Geocoding service, so that the library runs where Google can't be reached:
// it answers the same requests from the places in places.json.
using System.Collections.Specialized;
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace GeocodeStub
{
    public static class Program
    {
        private static readonly JArray Places = JArray.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "places.json")));

        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://localhost:5055/";
            Start(prefix);
            Console.WriteLine("Geocoding stand-in listening on " + prefix + "maps/api/geocode/json");
            Thread.Sleep(Timeout.Infinite);
        }

        public static void Start(string prefix)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context = listener.GetContext();
                    context.Response.ContentType = "application/json; charset=utf-8";
                    context.Response.Close(Encoding.UTF8.GetBytes(Geocode(context.Request.QueryString).ToString()), false);
                }
            }) { IsBackground = true }.Start();
        }

        private static JObject Geocode(NameValueCollection query)
        {
            if (string.IsNullOrEmpty(query["key"]))
            {
                // The stub omits the error_message field that Google's service adds to a
                // REQUEST_DENIED answer.
                return new JObject { ["status"] = "REQUEST_DENIED", ["results"] = new JArray() };
            }

            IEnumerable<JToken> found;
            string[] latlng = (query["latlng"] ?? "").Split(',');
            if (!string.IsNullOrEmpty(query["address"]))
            {
                string[] words = Words(query["address"]);
                // A place matches only if every word of the query appears among its
                // formatted_address words, unlike Google, which also resolves partial or loosely
                // written addresses.
                found = Places.Where(place => words.All(Words((string)place["formatted_address"]).Contains));
            }
            else if (latlng.Length == 2
                && double.TryParse(latlng[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double lat)
                && double.TryParse(latlng[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double lng))
            {
                // The stub returns at most one place, and only within 1000 m, whereas Google's
                // reverse geocoding usually returns several results for a point.
                found = Places.OrderBy(place => Metres(lat, lng, place)).Take(1).Where(place => Metres(lat, lng, place) <= 1000);
            }
            else
            {
                return new JObject { ["status"] = "INVALID_REQUEST", ["results"] = new JArray() };
            }

            JArray results = new JArray(found.Select(place => new JObject
            {
                ["formatted_address"] = place["formatted_address"],
                ["address_components"] = new JArray(((JObject)place["components"]).Properties().Select(component =>
                    new JObject { ["long_name"] = component.Value, ["types"] = new JArray(component.Name) })),
                ["geometry"] = new JObject
                {
                    ["location"] = new JObject { ["lat"] = place["lat"], ["lng"] = place["lng"] },
                    ["location_type"] = place["location_type"]
                }
            }));
            return new JObject { ["status"] = results.Count > 0 ? "OK" : "ZERO_RESULTS", ["results"] = results };
        }

        private static string[] Words(string text)
        {
            return Regex.Matches(text.ToLowerInvariant(), @"[\p{L}\p{N}]+").Select(match => match.Value).ToArray();
        }

        // Great-circle distance from the point to the place.
        private static double Metres(double lat, double lng, JToken place)
        {
            double radians = Math.PI / 180, placeLat = (double)place["lat"];
            double a = Math.Pow(Math.Sin((placeLat - lat) * radians / 2), 2)
                + Math.Cos(lat * radians) * Math.Cos(placeLat * radians) * Math.Pow(Math.Sin(((double)place["lng"] - lng) * radians / 2), 2);
            return 2 * 6371000 * Math.Asin(Math.Sqrt(a));
        }
    }
}
