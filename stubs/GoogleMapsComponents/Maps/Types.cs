// Stand-in for the BlazorGoogleMaps package, written for this project.
namespace GoogleMapsComponents.Maps;

/// <summary>
/// Only Roadmap is defined in this stub; the package's enum also has Hybrid, Satellite and Terrain.
/// </summary>
public enum MapTypeId { Roadmap }

public class LatLngLiteral
{
    public LatLngLiteral() { }
    public LatLngLiteral(double lat, double lng) { Lat = lat; Lng = lng; }
    public double Lat { get; set; }
    public double Lng { get; set; }
}

public class MapOptions
{
    public int Zoom { get; set; }
    public LatLngLiteral Center { get; set; }
    public MapTypeId MapTypeId { get; set; }
}

public class Point { public double X { get; set; } public double Y { get; set; } }

public class Size { public double Width { get; set; } public double Height { get; set; } }

public class Icon
{
    public Point Anchor { get; set; }
    public Size Size { get; set; }
    public string Url { get; set; }
}

public class PolygonOptions
{
    public string StrokeColor { get; set; }
    public string FillColor { get; set; }
    public float FillOpacity { get; set; }
    public bool Draggable { get; set; }
    public bool Editable { get; set; }
    public int ZIndex { get; set; }
    public Map Map { get; set; }
}

public class PolylineOptions
{
    public bool Draggable { get; set; }
    public bool Editable { get; set; }
    public bool Clickable { get; set; }
    public Map Map { get; set; }
    public int StrokeWeight { get; set; }
    public float StrokeOpacity { get; set; }
    public string StrokeColor { get; set; }
    public int ZIndex { get; set; }
}

public class MarkerOptions
{
    public Icon Icon { get; set; }
    public bool Draggable { get; set; }
    public bool Clickable { get; set; }
    public Map Map { get; set; }
    public int ZIndex { get; set; }
}
