/*
 * Identity, status and version members of a project design review plan; the class is partial, so
 * members declared elsewhere, such as SuggestedAuditor, join it.
 */
namespace Zaldetor.Model.Projects.PDRP;

public partial class ProjectDesignReviewPlan
{
    public string Id { get; set; } = string.Empty;
    public string ProjectPeriodId { get; set; } = string.Empty;
    public string ProjectId { get; set; } = string.Empty;
    public string ProjectOwnerId { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    public int MajorVersion { get; set; }
    /// <summary>
    /// The section pages copy MinorVersion into each change record they store.
    /// </summary>
    public int MinorVersion { get; set; }
    public DateTime UpdatedAt { get; set; }
}
