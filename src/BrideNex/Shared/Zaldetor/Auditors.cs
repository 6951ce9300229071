/*
 * Plain data for an auditor's contact details and for the auditor suggested for a plan. The
 * suggestion is added to ProjectDesignReviewPlan here; because the class is partial, this member
 * joins the class's other members.
 */
namespace Zaldetor.Model.Users
{
    public class Auditor
    {
        public string Id { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string Email { get; set; } = string.Empty;
        public string Phone { get; set; } = string.Empty;
    }
}

namespace Zaldetor.Model.Models.Projects.PDRP
{
    /// <summary>
    /// The auditor the program manager suggests when approving a PIN, if he knows one.
    /// </summary>
    public class SuggestedAuditor
    {
        public bool IsKnown { get; set; }
        public string AuditorId { get; set; } = string.Empty;
        public string AuditorName { get; set; } = string.Empty;
        public string AuditorEmail { get; set; } = string.Empty;
        public string AuditorPhone { get; set; } = string.Empty;
    }
}

namespace Zaldetor.Model.Projects.PDRP
{
    public partial class ProjectDesignReviewPlan
    {
        /// <summary>
        /// The type name is fully qualified because the suggestion's type sits in a different
        /// namespace from the plan.
        /// </summary>
        public Zaldetor.Model.Models.Projects.PDRP.SuggestedAuditor SuggestedAuditor { get; set; } = new();
    }
}
