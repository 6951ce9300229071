using GoogleMapsComponents.Maps;

namespace BrideNex.Commons.Client.Import.ShapefileParser;

public static class ShapeFileReader
{
    /// <summary>
    /// The centre of points on the globe: the mean of their unit vectors, turned back into latitude and longitude.
    /// </summary>
    public static LatLngLiteral GetCentralGeoCoordinate(List<LatLngLiteral> coordinates)
    {
        double x = 0, y = 0, z = 0;
        foreach (var c in coordinates)
        {
            var lat = c.Lat * Math.PI / 180;
            var lng = c.Lng * Math.PI / 180;
            x += Math.Cos(lat) * Math.Cos(lng);
            y += Math.Cos(lat) * Math.Sin(lng);
            z += Math.Sin(lat);
        }

        x /= coordinates.Count;
        y /= coordinates.Count;
        z /= coordinates.Count;
        return new LatLngLiteral(Math.Atan2(z, Math.Sqrt(x * x + y * y)) * 180 / Math.PI, Math.Atan2(y, x) * 180 / Math.PI);
    }
}
