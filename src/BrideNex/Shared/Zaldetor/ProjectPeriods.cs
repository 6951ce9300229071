/*
 * Describes a project period: its project, start and end dates, status, its own list of goal
 * items, and the plans made in it, each kept as a plan id with a status.
 */
using Zaldetor.Model.Projects;
using Zaldetor.Model.Projects.PIN;

namespace Zaldetor.Model.ProjectPeriods;

public class ProjectPeriod
{
    public string Id { get; set; } = string.Empty;
    public string ProjectId { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    public List<SdgItem> ProjectSdg { get; set; } = new();
    public ProjectShort Project { get; set; } = new();
    public long StartDate { get; set; }
    public long EndDate { get; set; }
    public List<ProjectPeriodPDRP> Pdrps { get; set; } = new();
}

public class ProjectPeriodPDRP
{
    public string PdrpId { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
}
