namespace Zaldetor.Model.Projects;

/// <summary>
/// A program manager's access to one project, with his role on it.
/// </summary>
public class ProjectPMAccess
{
    public string Id { get; set; } = string.Empty;
    public string PmId { get; set; } = string.Empty;
    public string ProjectId { get; set; } = string.Empty;
    public string PmRole { get; set; } = string.Empty;
}
