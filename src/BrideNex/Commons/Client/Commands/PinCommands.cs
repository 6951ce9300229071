/*
 * Requests that create or delete project areas, project periods and PDRPs, copy a PIN's files to a
 * PDRP, and list auditors. Each class name is the route CommandHandler posts to. The response type
 * decides what comes back: a plain ApiResponseDto only carries success and a message, while the
 * period, PDRP and copy requests return data.
 */
using BrideNex.Shared.Responses;
using BrideNex.Shared.Responses.Base;
using MediatR;
using Zaldetor.Model.ProjectPeriods;
using Zaldetor.Model.Projects;
using Zaldetor.Model.Projects.PDRP;

namespace BrideNex.Commons.Client.Commands;

/// <summary>
/// The part to create and the owner it belongs to.
/// </summary>
public class CreateProjectAreaRequestCommand : IRequest<DataCommandClientResponse<ApiResponseDto>>
{
    public ProjectAreaPart ProjectAreaPart { get; set; } = new();
    public string ProjectOwnerId { get; set; } = string.Empty;
}

/// <summary>
/// Needs both the area id and its owner id.
/// </summary>
public class DeleteProjectAreaRequestCommand : IRequest<DataCommandClientResponse<ApiResponseDto>>
{
    public string Id { get; set; } = string.Empty;
    public string ProjectOwnerId { get; set; } = string.Empty;
}

/// <summary>
/// Answers with the period, unlike the delete below, which only reports success.
/// </summary>
public class CreateProjectPeriodRequestCommand : IRequest<DataCommandClientResponse<ProjectPeriodResponseDto>>
{
    public ProjectPeriod ProjectPeriod { get; set; } = new();
}

public class DeleteProjectPeriodRequestCommand : IRequest<DataCommandClientResponse<ApiResponseDto>>
{
    public string Id { get; set; } = string.Empty;
    public string ProjectId { get; set; } = string.Empty;
}

/// <summary>
/// Copies the PIN's files to the PDRP's paths; answers which new path each old path got.
/// </summary>
public class CopyPinToPdrpRequestCommand : IRequest<DataCommandClientResponse<FilePathsResponseDto>>
{
    /// <summary>
    /// All four ids go together: they locate the PIN whose files are copied and the PDRP whose
    /// paths receive them.
    /// </summary>
    public string ProjectId { get; set; } = string.Empty;
    public string ProjectPeriodId { get; set; } = string.Empty;
    public string PdrpId { get; set; } = string.Empty;
    public string PinId { get; set; } = string.Empty;
}

public class CreatePdrpRequestCommand : IRequest<DataCommandClientResponse<PdrpResponseDto>>
{
    public ProjectDesignReviewPlan Pdrp { get; set; } = new();
}

public class DeletePdrpRequestCommand : IRequest<DataCommandClientResponse<ApiResponseDto>>
{
    public string Id { get; set; } = string.Empty;
    public string ProjectPeriodId { get; set; } = string.Empty;
}

/// <summary>
/// Has no properties, so its body is "{}".
/// </summary>
public class GetAuditorsRequestCommand : IRequest<DataCommandClientResponse<AuditorsResponseDto>>
{
}
