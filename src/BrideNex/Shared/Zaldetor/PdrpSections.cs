namespace Zaldetor.Model.Projects.PDRP;

/// <summary>
/// What every section of a plan carries: its review status ("pending", "approved") and when it was last saved (unix seconds).
/// </summary>
public abstract class PdrpSection
{
    public string Status { get; set; } = string.Empty;
    public long UpdatedAt { get; set; }
}

/// <summary>
/// A PDRP-only section: what the farmer or the manager wrote in it.
/// </summary>
public abstract class PdrpTextSection : PdrpSection
{
    public string Description { get; set; } = string.Empty;
}

public class ProjectRelationWithRegenerativeAg : PdrpTextSection { }

public class ProjectInvestmentAnalysis : PdrpTextSection { }

public class ProjectManagingDataQuality : PdrpTextSection
{
    public string RecordsPath { get; set; }
}

public class ProjectRegionRegenerativeAgProfile : PdrpTextSection { }

public class ProjectActivityMonitoring : PdrpTextSection { }

public class ProjectGhgSsrForMonitoring : PdrpTextSection { }

public class ProjectBaselineGhgSsr : PdrpTextSection { }

public class ProjectRiskAssessment : PdrpTextSection { }

public class ProjectBarrierAssessment : PdrpTextSection { }

public class Leakage : PdrpTextSection { }
