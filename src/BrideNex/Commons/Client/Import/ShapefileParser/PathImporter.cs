using System.Text.Json;
using GoogleMapsComponents.Maps;

namespace BrideNex.Commons.Client.Import.ShapefileParser;

public static class PathImporter
{
    /// <summary>
    /// The points, in order, of the lines of a GeoJSON feature collection (positions are [longitude, latitude]).
    /// </summary>
    public static async Task<List<LatLngLiteral>> ParsePathToCoordinates(byte[] content)
    {
        using var document = await JsonDocument.ParseAsync(new MemoryStream(content));
        return document.RootElement.GetProperty("features").EnumerateArray()
            .SelectMany(f => f.GetProperty("geometry").GetProperty("coordinates").EnumerateArray())
            .Select(p => new LatLngLiteral(p[1].GetDouble(), p[0].GetDouble()))
            .ToList();
    }
}
