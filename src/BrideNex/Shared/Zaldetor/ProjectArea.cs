using Zaldetor.Model.Measurements;

namespace Zaldetor.Model.Projects;

/// <summary>
/// The fields (farm plots) of a project: who owns them and where their boundaries are.
/// </summary>
public class ProjectArea
{
    public string OwnershipStatus { get; set; } = string.Empty;
    public long OwnershipUpdatedAt { get; set; }
    public string BoundariesStatus { get; set; } = string.Empty;
    public long BoundariesUpdatedAt { get; set; }
    public double TotalArea { get; set; }
    public string DisplayUnit { get; set; } = string.Empty;

    /// <summary>
    /// The path of the boundaries ZIP sent with the application form.
    /// </summary>
    public string Boundaries { get; set; } = string.Empty;
    public List<ProjectAreaField> Fields { get; set; } = new();
}

public class ProjectAreaField
{
    public string Id { get; set; } = string.Empty;
    public string FieldName { get; set; } = string.Empty;
    public double ReportedArea { get; set; }
    public double ComputedArea { get; set; }
    public string OwnershipDocuments { get; set; } = string.Empty;
    public long OwnershipDocumentUploadedAt { get; set; }
    public string PermissionDocument { get; set; } = string.Empty;
    public long PermissionDocumentUploadedAt { get; set; }
    public List<ProjectAreaBoundary> Boundaries { get; set; } = new();
    public List<ProjectAreaBoundary> Excluded { get; set; } = new();
}

/// <summary>
/// One boundary or excluded-area file of a field.
/// </summary>
public class ProjectAreaBoundary
{
    public string Source { get; set; } = string.Empty;
    public GeoPolygon Boundaries { get; set; } = new();
}
