/*
 * Adds the plan's baseline measurement references, which start as an empty list.
 */
using Zaldetor.Model.Measurements;

namespace Zaldetor.Model.Projects.PDRP;

public partial class ProjectDesignReviewPlan
{
    public List<MeasurementReference> BaselineMeasurements { get; set; } = new();
}
