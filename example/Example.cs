// Looks up an address's coordinates, or the address at a point: `Example "address"` or `Example lat lng`.
// GEOCODE_URL, when set, points the library at another geocoding service, such as the stand-in in stubs/.
using System.Globalization;

GeoLocation.GeoLocation geo = new GeoLocation.GeoLocation();
string url = Environment.GetEnvironmentVariable("GEOCODE_URL");
if (!string.IsNullOrEmpty(url))
{
    geo.Url = url;
}

if (args.Length == 1)
{
    GeoLocation.LatitudeLongitude location = geo.AddressToLocation(args[0]);
    Console.WriteLine(location == null ? "No location found."
        : FormattableString.Invariant($"Latitude: {location.Latitude}\nLongitude: {location.Longitude}"));
}
else if (args.Length == 2)
{
    GeoLocation.AddressClass address = geo.LocationToAddress(double.Parse(args[0], CultureInfo.InvariantCulture),
        double.Parse(args[1], CultureInfo.InvariantCulture));
    Console.WriteLine(address == null ? "No address found." : "StreetAddress: " + address.StreetAddress
        + "\nStreetNumber: " + address.StreetNumber + "\nStreetName: " + address.StreetName + "\nCity: " + address.City
        + "\nState: " + address.State + "\nCountry: " + address.Country + "\nPostalCode: " + address.PostalCode);
}
else
{
    Console.WriteLine("Usage: Example \"address\" | Example latitude longitude");
}
