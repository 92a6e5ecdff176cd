// Stand-in for Xamarin.Forms.Maps: a map that keeps its pins and region so a text screen can list them.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Xamarin.Forms.Maps
{
    /// <summary>
    /// A map view; nothing is drawn, the pins and the region shown are kept.
    /// </summary>
    public class Map : View
    {
        public IList<Pin> Pins { get; } = new ObservableCollection<Pin>();

        /// <summary>
        /// The region shown, set by MoveToRegion; null until the map is moved.
        /// </summary>
        public MapSpan VisibleRegion { get; private set; }

        public void MoveToRegion(MapSpan mapSpan)
        {
            VisibleRegion = mapSpan;
        }
    }

    /// <summary>
    /// A marker on the map.
    /// </summary>
    public class Pin : Element
    {
        public Position Position { get; set; }

        public string Label { get; set; }

        public string Address { get; set; }

        public PinType Type { get; set; }

        public event EventHandler<PinClickedEventArgs> MarkerClicked;

        /// <summary>
        /// Raises MarkerClicked, as a tap on the marker does; the screen calls it.
        /// </summary>
        public void SendMarkerClick()
        {
            MarkerClicked?.Invoke(this, new PinClickedEventArgs());
        }
    }

    public class PinClickedEventArgs : EventArgs
    {
    }

    public enum PinType
    {
        Place
    }

    /// <summary>
    /// A point on the map, in degrees.
    /// </summary>
    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }

    /// <summary>
    /// A region of the map: a centre and a radius.
    /// </summary>
    public class MapSpan
    {
        MapSpan(Position center, Distance radius)
        {
            Center = center;
            Radius = radius;
        }

        public Position Center { get; }

        public Distance Radius { get; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            return new MapSpan(center, radius);
        }
    }

    /// <summary>
    /// A length on the map.
    /// </summary>
    public struct Distance
    {
        const double MetersPerMile = 1609.344;

        Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }

        public double Miles => Meters / MetersPerMile;

        public static Distance FromMiles(double miles)
        {
            return new Distance(miles * MetersPerMile);
        }

        /// <summary>
        /// The great-circle distance between two positions.
        /// </summary>
        public static Distance BetweenPositions(Position a, Position b)
        {
            double ToRadians(double degrees) => degrees * Math.PI / 180;
            double dLat = ToRadians(b.Latitude - a.Latitude);
            double dLng = ToRadians(b.Longitude - a.Longitude);
            double h = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(ToRadians(a.Latitude)) * Math.Cos(ToRadians(b.Latitude)) * Math.Pow(Math.Sin(dLng / 2), 2);
            return new Distance(2 * 6371000 * Math.Asin(Math.Sqrt(h)));
        }
    }

    /// <summary>
    /// The platform geocoder; the app only constructs it (its geocoding is done by the server).
    /// </summary>
    public class Geocoder
    {
    }
}
