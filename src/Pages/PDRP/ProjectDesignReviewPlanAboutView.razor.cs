/*
 * Holds the parameters an about view of a design review plan receives: the plan, a project and a
 * role string, each defaulting to a new instance or empty string.
 */
using Zaldetor.Model.Projects;
using Zaldetor.Model.Projects.PDRP;
using Microsoft.AspNetCore.Components;

namespace BrideNex.Program.Manager.Client.Pages.PDRP;

public partial class ProjectDesignReviewPlanAboutView : ComponentBase
{
    [Parameter] public ProjectDesignReviewPlan ProjectDesignReviewPlan { get; set; } = new ProjectDesignReviewPlan();
    [Parameter] public Project Project { get; set; } = new Project();

    [Parameter] public string PmRole { get; set; } = string.Empty;
}
