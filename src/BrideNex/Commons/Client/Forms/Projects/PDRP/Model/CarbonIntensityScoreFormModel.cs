using BrideNex.Commons.Client.Validation;
using Zaldetor.Model.Measurements;
using Zaldetor.Model.Projects.PDRP;

namespace BrideNex.Commons.Client.Forms.Projects.PDRP.Model;

/// <summary>
/// The carbon intensity scores of a plan, as the backend holds them.
/// </summary>
public class CarbonIntensityScoreFormModel
{
    public CarbonIntensityScoreFormModel()
    {
    }

    public CarbonIntensityScoreFormModel(ProjectDesignReviewPlan plan, List<CarbonIntensityScore> scores)
    {
        Scores = scores;
    }

    public List<CarbonIntensityScore> Scores { get; set; } = new();

    public class CarbonIntensityScoreFluentValidator : BaseFluentValidator<CarbonIntensityScoreFormModel>
    {
    }
}
