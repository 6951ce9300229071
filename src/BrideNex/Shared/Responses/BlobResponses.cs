/*
 * A backend answer carrying a stored file together with its replaced copy.
 */
using BrideNex.Shared.Model;
using BrideNex.Shared.Responses.Base;

namespace BrideNex.Shared.Responses;

public class BlobVersionedResponseDto : ApiResponseDto
{
    public BlobVersioned File { get; set; } = new();
}
