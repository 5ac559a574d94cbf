// Stands in for System.Device's location sensor (System.Device.Location): only the members the library uses; no sensor, so no position is known.
using System.Reflection;

[assembly: AssemblyVersion("4.0.0.0")]

namespace System.Device.Location
{
    public class GeoCoordinate
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public bool IsUnknown { get { return true; } }

        public static bool operator ==(GeoCoordinate left, GeoCoordinate right) { return ReferenceEquals(left, right); }
        public static bool operator !=(GeoCoordinate left, GeoCoordinate right) { return !ReferenceEquals(left, right); }
        public override bool Equals(object obj) { return ReferenceEquals(this, obj); }
        public override int GetHashCode() { return 0; }
    }

    public class GeoPosition<T>
    {
        public T Location { get; set; }
    }

    public class GeoCoordinateWatcher
    {
        public GeoPosition<GeoCoordinate> Position { get { return new GeoPosition<GeoCoordinate>(); } }
    }
}
