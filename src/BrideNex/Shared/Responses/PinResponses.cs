/*
 * Backend answers carrying a string-to-string map of file paths or a list of auditors.
 */
using BrideNex.Shared.Responses.Base;
using Zaldetor.Model.Users;

namespace BrideNex.Shared.Responses;

public class FilePathsResponseDto : ApiResponseDto
{
    public Dictionary<string, string> Files { get; set; } = new();
}

public class AuditorsResponseDto : ApiResponseDto
{
    public List<Auditor> Users { get; set; } = new();
}
