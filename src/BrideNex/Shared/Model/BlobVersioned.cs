namespace BrideNex.Shared.Model;

/// <summary>
/// A stored file and the copy of what it replaced (empty when it replaced nothing), so that a save can be undone.
/// </summary>
public class BlobVersioned
{
    public string Uri { get; set; } = string.Empty;
    public string SnapshotUri { get; set; } = string.Empty;
}
