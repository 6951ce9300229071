/*
 * Backend answers about claims: plan files as raw bytes, a text content, and either one auditor
 * communication or a list of them. Each payload starts as a new empty object or list, so it is
 * never null by default.
 */
using BrideNex.Shared.Responses.Base;
using Zaldetor.Model.CreditClaims.Communication;

namespace BrideNex.Shared.Responses;

public class PlanFilesResponseDto : ApiResponseDto
{
    public List<byte[]> Files { get; set; } = new();
}

public class ContentResponseDto : ApiResponseDto
{
    public string Content { get; set; } = string.Empty;
}

public class AuditorCommunicationsResponseDto : ApiResponseDto
{
    public List<AuditorCommunication> AuditorCommunications { get; set; } = new();
}

public class AuditorCommunicationResponseDto : ApiResponseDto
{
    public AuditorCommunication AuditorCommunication { get; set; } = new();
}
