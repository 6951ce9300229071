/*
 * Read requests for project managers, projects, PINs, project periods, PDRPs, access rights,
 * credit claims and file contents. CommandHandler posts each as camel-cased JSON to api/ followed
 * by the class name, so class and property names form the contract with the backend. Every string
 * defaults to empty rather than null, so an unset id goes out as "".
 */
using BrideNex.Shared.Responses;
using BrideNex.Shared.Responses.Base;
using MediatR;

namespace BrideNex.Commons.Client.Commands;

public class GetProgramManagerRequestCommand : IRequest<DataCommandClientResponse<ProgramManagerResponseDto>>
{
    public string ObjectId { get; set; } = string.Empty;
}

/// <summary>
/// A paged search. Page and PageSize default to 0 when not set.
/// </summary>
public class GetProjectsForProjectManagerRequestCommand : IRequest<DataCommandClientResponse<ProjectsResponseDto>>
{
    public string UserId { get; set; } = string.Empty;
    public string Country { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    /// <summary>
    /// Sent under the JSON key "searhText", so this spelling is what the backend reads.
    /// </summary>
    public string SearhText { get; set; } = string.Empty;
    public int Page { get; set; }
    public int PageSize { get; set; }
}

public class GetProjectRequestCommand : IRequest<DataCommandClientResponse<ProjectResponseDto>>
{
    public string ProjectId { get; set; } = string.Empty;
    public string ProjectOwnerId { get; set; } = string.Empty;
}

/// <summary>
/// Finds a PIN by project and partition, while GetPINRequestCommand below finds one by its own id
/// and project.
/// </summary>
public class GetPINForProjectRequestCommand : IRequest<DataCommandClientResponse<PinResponseDto>>
{
    public string ProjectId { get; set; } = string.Empty;
    public string PartitionId { get; set; } = string.Empty;
}

public class GetPINRequestCommand : IRequest<DataCommandClientResponse<PinResponseDto>>
{
    public string Id { get; set; } = string.Empty;
    public string ProjectId { get; set; } = string.Empty;
}

public class GetProjectPeriodRequestCommand : IRequest<DataCommandClientResponse<ProjectPeriodResponseDto>>
{
    public string ProjectId { get; set; } = string.Empty;
}

/// <summary>
/// Three ways to fetch a PDRP: by project and period here, by id alone, or by id and partition id.
/// </summary>
public class GetPdrpForProjectRequestCommand : IRequest<DataCommandClientResponse<PdrpResponseDto>>
{
    public string ProjectId { get; set; } = string.Empty;
    public string ProjectPeriodId { get; set; } = string.Empty;
}

public class GetPdrpByIdRequestCommand : IRequest<DataCommandClientResponse<PdrpResponseDto>>
{
    public string PdrpId { get; set; } = string.Empty;
}

public class GetPdrpRequestCommand : IRequest<DataCommandClientResponse<PdrpResponseDto>>
{
    public string Id { get; set; } = string.Empty;
    public string PartitionId { get; set; } = string.Empty;
}

/// <summary>
/// Asks what access one project manager has on one project.
/// </summary>
public class GetProjectPMAccessRequestCommand : IRequest<DataCommandClientResponse<ProjectPMAccessResponseDto>>
{
    public string PmId { get; set; } = string.Empty;
    public string ProjectId { get; set; } = string.Empty;
}

/// <summary>
/// The route is api/GetCreditClaimByProjectPeriodRequstCommand, spelled exactly as the class name.
/// </summary>
public class GetCreditClaimByProjectPeriodRequstCommand : IRequest<DataCommandClientResponse<CreditClaimResponseDto>>
{
    public string ProjectPeriodId { get; set; } = string.Empty;
}

/// <summary>
/// Reads a stored file by its path.
/// </summary>
public class GetFileContentRequestCommand : IRequest<DataCommandClientResponse<FileApiResponseDto>>
{
    public string Path { get; set; } = string.Empty;
}
