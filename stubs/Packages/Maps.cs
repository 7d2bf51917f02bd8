// Stand-in for Xamarin.Forms.Maps: a Map view that keeps its pins and the region it was moved to.
using System.Collections.Generic;

namespace Xamarin.Forms.Maps
{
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

    public struct Distance
    {
        public Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }

        public static Distance FromMeters(double meters)
        {
            return new Distance(meters);
        }
    }

    public class MapSpan
    {
        public Position Center { get; private set; }
        public Distance Radius { get; private set; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            return new MapSpan { Center = center, Radius = radius };
        }
    }

    public enum PinType
    {
        Place
    }

    public class Pin
    {
        public PinType Type { get; set; }
        public Position Position { get; set; }
        public string Label { get; set; }
    }

    public class Map : View
    {
        public IList<Pin> Pins { get; } = new List<Pin>();

        public bool HasScrollEnabled { get; set; } = true;

        public MapSpan VisibleRegion { get; private set; }

        public void MoveToRegion(MapSpan mapSpan)
        {
            // The move takes effect at once here, while in Xamarin.Forms.Maps VisibleRegion
            // changes only when the native map reports its new region.
            VisibleRegion = mapSpan;
        }
    }
}
