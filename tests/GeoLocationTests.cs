/*
 * Runs the geocoding library against the in-process stub service, not a real geocoder. The stub is
 * started once, on a loopback port the OS reports as unused, and every test gives a new
 * GeoLocation that stub's URL. The tests check coordinates for known addresses, address fields for
 * a nearby point, null results, and how decimals are formatted in requests.
 */
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace GeoLocation.Tests
{
    public class GeoLocationTests
    {
        /// <summary>
        /// The static initializer runs once per test class, so all tests share one stub listener.
        /// The stub's Start calls HttpListener.Start before it returns, so requests can be sent at
        /// once.
        /// </summary>
        private static readonly string StubUrl = StartStub();

        private static string StartStub()
        {
            string prefix = "http://localhost:" + FreePort() + "/";
            GeocodeStub.Program.Start(prefix);
            return prefix + "maps/api/geocode/json";
        }

        private static int FreePort()
        {
            // Port 0 makes the OS pick an unused port. The port is read back and the listener
            // stopped, which frees the port for the stub's HttpListener or for a closed-port test.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Theory]
        [InlineData("1600 Amphitheatre Parkway, Mountain View, CA", 37.4224764, -122.0842499)]
        [InlineData("221B Baker Street London", 51.5237629, -0.1584743)]
        public void AddressToLocation_GivesCoordinatesOfStreetAddress(string address, double latitude, double longitude)
        {
            LatitudeLongitude location = new GeoLocation { Url = StubUrl }.AddressToLocation(address);

            Assert.Equal(latitude, location.Latitude);
            Assert.Equal(longitude, location.Longitude);
        }

        [Fact]
        public void LocationToAddress_GivesFieldsOfNearbyStreetAddress()
        {
            AddressClass address = new GeoLocation { Url = StubUrl }.LocationToAddress(37.4225, -122.0842);

            Assert.Equal("1600", address.StreetNumber);
            Assert.Equal("Amphitheatre Parkway", address.StreetName);
            Assert.Equal("Mountain View", address.City);
            Assert.Equal("California", address.State);
            Assert.Equal("United States", address.Country);
            Assert.Equal("94043", address.PostalCode);
            Assert.Equal("1600 Amphitheatre Parkway, Mountain View, CA 94043, USA", address.StreetAddress);
        }

        [Theory]
        [InlineData("Berlin", false)]
        [InlineData("42 Nowhere Road", false)]
        [InlineData("1600 Amphitheatre Parkway", true)]
        public void AddressToLocation_GivesNullForApproximateUnknownOrUnreachable(string address, bool closedPort)
        {
            // With closedPort, a fresh port with nothing listening makes the request fail to
            // connect, and the test expects null rather than an exception.
            string url = closedPort ? "http://localhost:" + FreePort() + "/maps/api/geocode/json" : StubUrl;

            Assert.Null(new GeoLocation { Url = url }.AddressToLocation(address));
        }

        [Theory]
        [InlineData(-48.876667, -123.393333)]
        [InlineData(0, 0)]
        public void LocationToAddress_GivesNullWithoutCountryOrFarFromEveryPlace(double latitude, double longitude)
        {
            Assert.Null(new GeoLocation { Url = StubUrl }.LocationToAddress(latitude, longitude));
        }

        [Fact]
        public void LocationToAddress_SendsDotDecimalsUnderCommaCulture()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // de-DE uses a comma as its decimal separator. If the library formatted coordinates
            // with the current culture, latlng would read "51,5238,-0,1585". The stub would split
            // that into four parts and answer INVALID_REQUEST, so City would not be London.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal("London", new GeoLocation { Url = StubUrl }.LocationToAddress(51.5238, -0.1585).City);
            }
            finally
            {
                // Restoring the culture in finally keeps later tests on this thread from running
                // under de-DE, even when the assertion throws.
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
