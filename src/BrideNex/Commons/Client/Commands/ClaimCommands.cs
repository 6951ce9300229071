using BrideNex.Shared.Responses;
using BrideNex.Shared.Responses.Base;
using MediatR;
using Microsoft.AspNetCore.Components.Forms;
using Zaldetor.Model.CreditClaims;

namespace BrideNex.Commons.Client.Commands;

/// <summary>
/// The plan as a PDF, made from its sections.
/// </summary>
public class PdrpPlanRequestCommand : IRequest<DataCommandClientResponse<PlanFilesResponseDto>>
{
    public string Id { get; set; } = string.Empty;
    public string ProjectPeriodId { get; set; } = string.Empty;
    public string HostUrl { get; set; } = string.Empty;
    public bool IsDraft { get; set; }
}

/// <summary>
/// The next readable id of a credit claim.
/// </summary>
public class GenerateClaimCounterRequestCommand : IRequest<DataCommandClientResponse<ContentResponseDto>>
{
}

public class CreateCreditClaimRequestCommand : IRequest<DataCommandClientResponse<ApiResponseDto>>
{
    public CreditClaim CreditClaim { get; set; } = new();
    public string PdrpId { get; set; } = string.Empty;
    public string ProjectPeriodId { get; set; } = string.Empty;
}

public class GetAuditorCommunicationsRequestCommand : IRequest<DataCommandClientResponse<AuditorCommunicationsResponseDto>>
{
    public string CreditClaimId { get; set; } = string.Empty;
}

/// <summary>
/// The program manager's reply to a communication: Action "send", "saveDraft", "sendDraft" or "cancelDraft".
/// A draft keeps DraftAttachments (stored paths) and the new Files.
/// </summary>
public class EditAuditorCommunicationRequestCommand : IRequest<DataCommandClientResponse<AuditorCommunicationResponseDto>>
{
    public string Id { get; set; } = string.Empty;
    public string Action { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
    public bool IsAuditor { get; set; }
    public List<string> DraftAttachments { get; set; } = new();
    public List<IBrowserFile> Files { get; set; } = new();
}
