/*
 * Backend answers for single project documents, a program manager and a page of projects. Most
 * payloads start as new empty objects. The program manager and the project period start null, so
 * callers must check them before use.
 */
using BrideNex.Shared.Responses.Base;
using Zaldetor.Model.CreditClaims;
using Zaldetor.Model.ProjectPeriods;
using Zaldetor.Model.Projects;
using Zaldetor.Model.Projects.PDRP;
using Zaldetor.Model.Projects.PIN;
using Zaldetor.Model.Users;

namespace BrideNex.Shared.Responses;

/// <summary>
/// One page of items; TotalCount is held apart from Data, so it can exceed Data.Count.
/// </summary>
public class PaginatedList<T>
{
    public List<T> Data { get; set; } = new();
    public int TotalCount { get; set; }
}

public class ProgramManagerResponseDto : ApiResponseDto
{
    public ProgramManager User { get; set; }
}

public class ProjectsResponseDto : ApiResponseDto
{
    public PaginatedList<Project> Projects { get; set; } = new();
}

public class ProjectResponseDto : ApiResponseDto
{
    public Project Project { get; set; } = new();
}

public class PinResponseDto : ApiResponseDto
{
    public ProjectInterestNote ProjectInterestNote { get; set; } = new();
}

public class PdrpResponseDto : ApiResponseDto
{
    public ProjectDesignReviewPlan Pdrp { get; set; } = new();
}

public class ProjectPeriodResponseDto : ApiResponseDto
{
    public ProjectPeriod ProjectPeriod { get; set; }
}

public class CreditClaimResponseDto : ApiResponseDto
{
    public CreditClaim CreditClaim { get; set; } = new();
}

public class ProjectPMAccessResponseDto : ApiResponseDto
{
    public ProjectPMAccess ProjectPMAccess { get; set; } = new();
}
