namespace Zaldetor.Model.Projects;

/// <summary>
/// One field of an approved PIN, kept with the project: its area and its outline.
/// </summary>
public class ProjectAreaPart
{
    public string Id { get; set; } = string.Empty;
    public string ProjectId { get; set; } = string.Empty;
    public double ComputedArea { get; set; }
    public double SoilDensity { get; set; }
    public ProjectAreaPolygon Bounds { get; set; } = new();
}

public class ProjectAreaPolygon
{
    public List<Coordinate> Coordinates { get; set; } = new();
}

public class Coordinate
{
    public double Latitude { get; set; }
    public double Longitude { get; set; }
}
