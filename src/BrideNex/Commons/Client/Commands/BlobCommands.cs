using BrideNex.Shared.Model;
using BrideNex.Shared.Responses;
using BrideNex.Shared.Responses.Base;
using MediatR;
using Microsoft.AspNetCore.Components.Forms;

namespace BrideNex.Commons.Client.Commands;

/// <summary>
/// Stores a file at Path, keeping a copy of the file it replaces.
/// </summary>
public class SaveWithSnapshotRequestCommand : IRequest<DataCommandClientResponse<BlobVersionedResponseDto>>
{
    public IBrowserFile File { get; set; }
    public string Path { get; set; } = string.Empty;
}

/// <summary>
/// Puts back what the given saves replaced.
/// </summary>
public class RestoreSnapshotsRequestCommand : IRequest<DataCommandClientResponse<ApiResponseDto>>
{
    public List<BlobVersioned> Snapshots { get; set; } = new();
}
