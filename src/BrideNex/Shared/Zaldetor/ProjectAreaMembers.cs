/*
 * Adds a ProjectArea to both the interest note and the plan; both readiness checks read its
 * ownership and boundaries statuses.
 */
using Zaldetor.Model.Projects;

namespace Zaldetor.Model.Projects.PIN
{
    public partial class ProjectInterestNote
    {
        public ProjectArea ProjectArea { get; set; } = new();
    }
}

namespace Zaldetor.Model.Projects.PDRP
{
    public partial class ProjectDesignReviewPlan
    {
        public ProjectArea ProjectArea { get; set; } = new();
    }
}
