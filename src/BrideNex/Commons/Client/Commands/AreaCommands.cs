using BrideNex.Shared.Model;
using BrideNex.Shared.Responses.Base;
using MediatR;

namespace BrideNex.Commons.Client.Commands;

public class DeleteBlobsRequestCommand : IRequest<DataCommandClientResponse<ApiResponseDto>>
{
    public List<string> Blobs { get; set; } = new();
}

/// <summary>
/// One ZIP of a field's boundary files and excluded-area files.
/// </summary>
public class GetAreaBoundariesDocumentsRequestCommand : IRequest<DataCommandClientResponse<FileApiResponseDto>>
{
    public List<string> Boundaries { get; set; } = new();
    public List<string> Excluded { get; set; } = new();
}

/// <summary>
/// Drops the copies that saves with snapshots kept.
/// </summary>
public class DeleteSnapshotsRequestCommand : IRequest<DataCommandClientResponse<ApiResponseDto>>
{
    public List<BlobVersioned> Snapshots { get; set; } = new();
}
