using BrideNex.Commons.Client.Validation;
using FluentValidation;
using Microsoft.AspNetCore.Components.Forms;
using Zaldetor.Model.Measurements;
using Zaldetor.Model.Projects;
using Zaldetor.Model.Projects.PDRP;

namespace BrideNex.Commons.Client.Forms.Projects.PIN.Model;

/// <summary>
/// Editable copy of a ProjectArea; ToDbEntity maps it back property for property, except the
/// chosen, not yet uploaded files.
/// </summary>
public class ProjectAreaFormModel
{
    public ProjectAreaFormModel()
    {
    }

    public ProjectAreaFormModel(ProjectArea projectArea)
    {
        // Every field takes the area's DisplayUnit, so Describe prints the same unit for each
        // field of one area.
        Fields = projectArea.Fields.Select(f => new ProjectAreaFieldFormModel(f, projectArea.DisplayUnit)).ToList();
        TotalArea = projectArea.TotalArea;
        DisplayUnit = projectArea.DisplayUnit;
        BoundariesFilePath = projectArea.Boundaries;
    }

    public List<ProjectAreaFieldFormModel> Fields { get; set; } = new();
    public double TotalArea { get; set; }
    public string DisplayUnit { get; set; } = string.Empty;
    public string BoundariesFilePath { get; set; } = string.Empty;

    public ProjectArea ToDbEntity() => new()
    {
        Fields = Fields.Select(f => f.ToDbEntity()).ToList(),
        TotalArea = TotalArea,
        DisplayUnit = DisplayUnit,
        Boundaries = BoundariesFilePath,
    };

    /// <summary>
    /// One changed property per field added, removed or changed (name, area, boundary and excluded files).
    /// </summary>
    public static List<PDRPChangedProperty> GetChangerHistoryProjectAreaBoundaries(string sectionName, ProjectAreaFormModel edited, ProjectArea stored)
    {
        // Stored fields go through the form model so both sides are described alike. ToDictionary
        // throws ArgumentException when two fields share an Id.
        var before = stored.Fields.ToDictionary(f => f.Id, f => Describe(new ProjectAreaFieldFormModel(f, stored.DisplayUnit)));
        var after = edited.Fields.ToDictionary(f => f.Id, Describe);
        // Fields are matched by Id. A field only in before gets an empty NewValue (removed), and
        // one only in after gets an empty OldValue (added). Equal descriptions are dropped.
        // Example: stored {A, B} and edited {B changed, C} gives three entries: A removed, B
        // changed, C added.
        return before.Keys.Union(after.Keys)
            .Select(id => (Old: before.GetValueOrDefault(id, string.Empty), New: after.GetValueOrDefault(id, string.Empty)))
            .Where(change => change.Old != change.New)
            .Select(change => new PDRPChangedProperty { PropertyName = $"{sectionName}.Fields", OldValue = change.Old, NewValue = change.New })
            .ToList();
    }

    /// <summary>
    /// Only the name, reported area, unit and file names count. Editing ComputedArea, the documents
    /// or a polygon alone records no change.
    /// </summary>
    private static string Describe(ProjectAreaFieldFormModel field) =>
        $"{field.FieldName}: {field.ReportedArea} {field.DisplayUnit}; boundaries: {string.Join(", ", field.Boundaries.Select(b => b.FileName))}"
        + $"; excluded: {string.Join(", ", field.Excluded.Select(b => b.FileName))}";

    /// <summary>
    /// Every field named, with an area and its ownership and usage-permission documents.
    /// </summary>
    public class ProjectAreaOwnershipFluentValidator : BaseFluentValidator<ProjectAreaFormModel>
    {
        /// <summary>
        /// A document rule passes with either a stored path or a newly chosen file, so a field
        /// needs one of the two for ownership and one for permission.
        /// </summary>
        public ProjectAreaOwnershipFluentValidator()
        {
            RuleFor(x => x.Fields).NotEmpty();
            RuleForEach(x => x.Fields).ChildRules(field =>
            {
                field.RuleFor(f => f.FieldName).NotEmpty();
                // Zero and negative areas fail.
                field.RuleFor(f => f.ReportedArea).GreaterThan(0);
                field.RuleFor(f => f.OwnershipDocumentsFilePath).NotEmpty().When(f => f.OwnershipDocumentsFile == null);
                field.RuleFor(f => f.PermissionDocumentsFilePath).NotEmpty().When(f => f.PermissionDocumentsFile == null);
            });
        }
    }

    /// <summary>
    /// Every field named, with an area and at least one boundary file.
    /// </summary>
    public class ProjectAreaBoundariesFluentValidator : BaseFluentValidator<ProjectAreaFormModel>
    {
        public ProjectAreaBoundariesFluentValidator()
        {
            RuleFor(x => x.Fields).NotEmpty();
            RuleForEach(x => x.Fields).ChildRules(field =>
            {
                field.RuleFor(f => f.FieldName).NotEmpty();
                field.RuleFor(f => f.ReportedArea).GreaterThan(0);
                // Counts entries, stored or just chosen alike; the polygons themselves are not
                // checked.
                field.RuleFor(f => f.Boundaries).NotEmpty();
            });
        }
    }
}

public class ProjectAreaFieldFormModel
{
    public ProjectAreaFieldFormModel()
    {
    }

    public ProjectAreaFieldFormModel(ProjectAreaField field, string displayUnit)
    {
        Id = field.Id;
        FieldName = field.FieldName;
        ReportedArea = field.ReportedArea;
        ComputedArea = field.ComputedArea;
        DisplayUnit = displayUnit;
        OwnershipDocumentsFilePath = field.OwnershipDocuments;
        OwnershipDocumentUploadedAt = field.OwnershipDocumentUploadedAt;
        PermissionDocumentsFilePath = field.PermissionDocument;
        PermissionDocumentUploadedAt = field.PermissionDocumentUploadedAt;
        // Loaded entries get no SourceFile, so their FileName comes from the stored path.
        Boundaries = field.Boundaries.Select(b => new ProjectAreaFileFormModel { Source = b.Source, Boundaries = b.Boundaries }).ToList();
        Excluded = field.Excluded.Select(b => new ProjectAreaFileFormModel { Source = b.Source, Boundaries = b.Boundaries }).ToList();
    }

    /// <summary>
    /// A new field gets a fresh Guid. A loaded field keeps its stored Id, which the change history
    /// matches on.
    /// </summary>
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string FieldName { get; set; } = string.Empty;
    public double ReportedArea { get; set; }
    public double ComputedArea { get; set; }
    public string DisplayUnit { get; set; } = string.Empty;
    public string OwnershipDocumentsFilePath { get; set; } = string.Empty;
    public long OwnershipDocumentUploadedAt { get; set; }
    /// <summary>
    /// Holds a chosen document before upload; ToDbEntity carries only the path, never this file.
    /// </summary>
    public IBrowserFile OwnershipDocumentsFile { get; set; }
    public string PermissionDocumentsFilePath { get; set; } = string.Empty;
    public long PermissionDocumentUploadedAt { get; set; }
    public IBrowserFile PermissionDocumentsFile { get; set; }
    public List<ProjectAreaFileFormModel> Boundaries { get; set; } = new();
    public List<ProjectAreaFileFormModel> Excluded { get; set; } = new();

    /// <summary>
    /// The chosen IBrowserFile values are not mapped; only paths already set reach the entity.
    /// </summary>
    public ProjectAreaField ToDbEntity() => new()
    {
        Id = Id,
        FieldName = FieldName,
        ReportedArea = ReportedArea,
        ComputedArea = ComputedArea,
        OwnershipDocuments = OwnershipDocumentsFilePath,
        OwnershipDocumentUploadedAt = OwnershipDocumentUploadedAt,
        PermissionDocument = PermissionDocumentsFilePath,
        PermissionDocumentUploadedAt = PermissionDocumentUploadedAt,
        Boundaries = Boundaries.Select(b => new ProjectAreaBoundary { Source = b.Source, Boundaries = b.Boundaries }).ToList(),
        Excluded = Excluded.Select(b => new ProjectAreaBoundary { Source = b.Source, Boundaries = b.Boundaries }).ToList(),
    };
}

/// <summary>
/// A stored file (Source) with its polygon, or one chosen and not yet uploaded (SourceFile).
/// </summary>
public class ProjectAreaFileFormModel
{
    public string Source { get; set; } = string.Empty;
    public IBrowserFile SourceFile { get; set; }
    public GeoPolygon Boundaries { get; set; } = new();

    /// <summary>
    /// A chosen file's name wins over the stored path; Source "plans/field1.kml" gives
    /// "field1.kml".
    /// </summary>
    public string FileName => SourceFile?.Name ?? Path.GetFileName(Source);
}
