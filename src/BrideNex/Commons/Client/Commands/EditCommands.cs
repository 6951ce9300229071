using BrideNex.Shared.Responses.Base;
using MediatR;
using Zaldetor.Model.Projects;
using Zaldetor.Model.Projects.PDRP;

namespace BrideNex.Commons.Client.Commands;

/// <summary>
/// Sets one part of a PIN: Section is a "/"-path of camelCase property names into the document, Data.Value the
/// new value (Data.Key names its type), Index the position in a list.
/// </summary>
public class EditPinRequestCommand : IRequest<DataCommandClientResponse<ApiResponseDto>>
{
    public string Id { get; set; } = string.Empty;
    public string PartitionId { get; set; } = string.Empty;
    public string Section { get; set; } = string.Empty;
    public KeyValuePair<string, object> Data { get; set; }
    public bool IsResetProjectContract { get; set; }
    public int? Index { get; set; }
}

/// <summary>
/// Sets one part of a PDRP, as EditPinRequestCommand does for a PIN.
/// </summary>
public class EditPdrpRequestCommand : IRequest<DataCommandClientResponse<ApiResponseDto>>
{
    public string Id { get; set; } = string.Empty;
    public string PartitionId { get; set; } = string.Empty;
    public string Section { get; set; } = string.Empty;
    public KeyValuePair<string, object> Data { get; set; }
    public int? Index { get; set; }
}

public class EditProjectRequestCommand : IRequest<DataCommandClientResponse<ApiResponseDto>>
{
    public Project Project { get; set; } = new();
}

public class CreatePDRPChangeRecordRequestCommand : IRequest<DataCommandClientResponse<ApiResponseDto>>
{
    public PDRPChangeRecord ChangeRecord { get; set; } = new();
}
