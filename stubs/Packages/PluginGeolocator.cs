// Stand-in for Plugin.Geolocator: the last known position is the one the phone was given.
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator
{
    /// <summary>
    /// The location service of the phone.
    /// </summary>
    public static class CrossGeolocator
    {
        /// <summary>
        /// Filled by the phone stand-in with the position it was given; null, as on a device
        /// without a fix, until then.
        /// </summary>
        public static Position LastKnownPosition { get; set; }

        public static GeolocatorImplementation Current { get; } = new GeolocatorImplementation();
    }

    /// <summary>
    /// A location service that is present and switched on, and knows only the position it was given.
    /// </summary>
    public class GeolocatorImplementation
    {
        public bool IsGeolocationAvailable => true;

        public bool IsGeolocationEnabled => true;

        public Task<Position> GetLastKnownLocationAsync()
        {
            return Task.FromResult(CrossGeolocator.LastKnownPosition);
        }
    }
}

namespace Plugin.Geolocator.Abstractions
{
    /// <summary>
    /// A position in degrees.
    /// </summary>
    public class Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }
}
