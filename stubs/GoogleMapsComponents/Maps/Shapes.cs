// Stand-in for the BlazorGoogleMaps package, written for this project.
using Microsoft.JSInterop;

namespace GoogleMapsComponents.Maps;

/// <summary>The map of one GoogleMap component: the shapes drawn on it. The view always fits
/// all the shapes, so the centre and zoom asked for are not needed.</summary>
public class Map
{
    internal readonly List<Shape> Shapes = new();
    internal event Action Changed;

    internal void Notify() => Changed?.Invoke();

    public Task SetCenter(LatLngLiteral center) => Task.CompletedTask;

    public Task SetZoom(int zoom) => Task.CompletedTask;
}

/// <summary>A polygon, polyline or marker, drawn on at most one map.</summary>
public abstract class Shape
{
    internal Map Map;
    internal int ZIndex;
    internal List<LatLngLiteral> Path = new();

    public Task SetMap(Map map)
    {
        if (Map != map)
        {
            Map?.Shapes.Remove(this);
            Map?.Notify();
            Map = map;
            Map?.Shapes.Add(this);
        }
        Map?.Notify();
        return Task.CompletedTask;
    }

    private protected Task SetPoints(IEnumerable<LatLngLiteral> points)
    {
        Path = points?.Where(p => p != null).ToList() ?? new();
        Map?.Notify();
        return Task.CompletedTask;
    }
}

public class Polygon : Shape
{
    internal PolygonOptions Options;

    public static async Task<Polygon> CreateAsync(IJSRuntime jsRuntime, PolygonOptions opts)
    {
        var shape = new Polygon { Options = opts, ZIndex = opts.ZIndex };
        await shape.SetMap(opts.Map);
        return shape;
    }

    public Task SetPath(List<LatLngLiteral> path) => SetPoints(path);
}

public class Polyline : Shape
{
    internal PolylineOptions Options;

    public static async Task<Polyline> CreateAsync(IJSRuntime jsRuntime, PolylineOptions opts)
    {
        var shape = new Polyline { Options = opts, ZIndex = opts.ZIndex };
        await shape.SetMap(opts.Map);
        return shape;
    }

    public Task SetPath(List<LatLngLiteral> path) => SetPoints(path);
}

public class Marker : Shape
{
    internal MarkerOptions Options;

    public static async Task<Marker> CreateAsync(IJSRuntime jsRuntime, MarkerOptions opts)
    {
        var shape = new Marker { Options = opts, ZIndex = opts.ZIndex };
        await shape.SetMap(opts.Map);
        return shape;
    }

    public Task SetPosition(LatLngLiteral position) => SetPoints([position]);
}
