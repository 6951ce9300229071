namespace Zaldetor.Model.ProjectPeriods;

public class ProjectPeriod
{
    public string Id { get; set; } = string.Empty;
    public string ProjectId { get; set; } = string.Empty;
    public List<ProjectPeriodPdrp> Pdrps { get; set; } = new();
}

public class ProjectPeriodPdrp
{
    public string PdrpId { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
}
