namespace Zaldetor.Model.Projects.PDRP;

public partial class ProjectDesignReviewPlan
{
    public ProjectRelationWithRegenerativeAg RelationWithRegenerativeAg { get; set; } = new();
    public ProjectInvestmentAnalysis InvestmentAnalysis { get; set; } = new();
    public ProjectManagingDataQuality ManagingDataQuality { get; set; } = new();
    public ProjectRegionRegenerativeAgProfile RegionRegenerativeAgProfile { get; set; } = new();
    public ProjectActivityMonitoring ProjectActivityMonitoring { get; set; } = new();
    public ProjectGhgSsrForMonitoring GhgSsrForMonitoring { get; set; } = new();
    public ProjectBaselineGhgSsr BaselineGhgSsr { get; set; } = new();
    public ProjectRiskAssessment RiskAssessment { get; set; } = new();
    public ProjectBarrierAssessment BarrierAssessment { get; set; } = new();
    public Leakage Leakage { get; set; } = new();
}
