namespace Zaldetor.Model.Projects.PDRP;

public partial class ProjectDesignReviewPlan
{
    /// <summary>
    /// Every section of the plan is approved, so its credits can be claimed.
    /// </summary>
    public bool ReadyForPreapprove() =>
        ReadyForBaselineDetermination() && new[]
        {
            ProjectBaselineDetermination.Status, MrvContract.Status, RelationWithRegenerativeAg.Status, InvestmentAnalysis.Status,
            ManagingDataQuality.Status, RegionRegenerativeAgProfile.Status, ProjectActivityMonitoring.Status, GhgSsrForMonitoring.Status,
            BaselineGhgSsr.Status, RiskAssessment.Status, BarrierAssessment.Status, Leakage.Status,
        }.All(status => status == "approved");
}
