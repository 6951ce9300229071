namespace Zaldetor.Model.Projects.PDRP;

/// <summary>
/// One property of a plan that a save changed.
/// </summary>
public class PDRPChangedProperty
{
    public string PropertyName { get; set; } = string.Empty;
    public string OldValue { get; set; } = string.Empty;
    public string NewValue { get; set; } = string.Empty;
}

/// <summary>
/// What a save changed in one section of a plan, and who saved it when.
/// </summary>
public class PDRPChangeRecord
{
    public string Id { get; set; } = string.Empty;
    public string PdrpId { get; set; } = string.Empty;
    public string ProjectPeriodId { get; set; } = string.Empty;
    public string Section { get; set; } = string.Empty;
    public bool ChangedByProgramManager { get; set; }
    public int MinorVersion { get; set; }
    public long CreatedAt { get; set; }
    public List<PDRPChangedProperty> Properties { get; set; } = new();
}
