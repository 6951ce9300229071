using GoogleMapsComponents.Maps;
using Zaldetor.Model.Measurements;

namespace BrideNex.Shared;

public static class PolygonUtils
{
    /// <summary>
    /// The outer ring of a polygon as map coordinates.
    /// </summary>
    public static List<LatLngLiteral> ToGoogleCoordinates(GeoPolygon polygon) =>
        polygon.Coordinates.FirstOrDefault()?.Select(p => new LatLngLiteral(p[1], p[0])).ToList() ?? new();

    /// <summary>
    /// Square metres to acres.
    /// </summary>
    public static double ToAcres(this double squareMetres) => squareMetres / 4046.8564224;
}
