// Part of the backend stand-in: the documents and files it holds.
using System.Text.Json.Nodes;

namespace Backend;

/// <summary>
/// The JSON documents, one collection per file of the data folder (users.json is "users"), and the files
/// (blobs) under a folder of their own, first copied from the data folder's blobs/.
/// </summary>
public class Store
{
    private readonly Dictionary<string, JsonArray> collections = new();

    public Store(string dataDir, string blobDir)
    {
        foreach (var file in Directory.GetFiles(dataDir, "*.json"))
        {
            collections[Path.GetFileNameWithoutExtension(file)] = JsonNode.Parse(File.ReadAllText(file))!.AsArray();
        }

        BlobDir = string.IsNullOrEmpty(blobDir) ? Path.Combine(Path.GetTempPath(), $"pm-backend-blobs-{Guid.NewGuid():N}") : blobDir;
        var seed = Path.Combine(dataDir, "blobs");
        if (Directory.Exists(seed))
        {
            foreach (var file in Directory.GetFiles(seed, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(BlobDir, Path.GetRelativePath(seed, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target)!);
                File.Copy(file, target, true);
            }
        }
    }

    public string BlobDir { get; }

    public JsonArray this[string collection] =>
        collections.TryGetValue(collection, out var items) ? items : collections[collection] = new JsonArray();

    public IEnumerable<JsonObject> All(string collection) => this[collection].OfType<JsonObject>();

    public JsonObject Find(string collection, Func<JsonObject, bool> match) => All(collection).FirstOrDefault(match);

    /// <summary>
    /// The full path of a stored file; a path that leaves the blob folder is refused.
    /// </summary>
    public string BlobPath(string path)
    {
        var full = Path.GetFullPath(Path.Combine(BlobDir, path.TrimStart('/')));
        return full.StartsWith(Path.GetFullPath(BlobDir)) ? full : throw new ArgumentException($"Invalid path {path}");
    }

    /// <summary>
    /// Stores a file the app sent ({name, contentType, content}) at a path.
    /// </summary>
    public void WriteBlob(string path, JsonNode file)
    {
        var full = BlobPath(path);
        Directory.CreateDirectory(Path.GetDirectoryName(full)!);
        File.WriteAllBytes(full, Convert.FromBase64String(file.Str("content")));
    }
}

public static class JsonExtensions
{
    /// <summary>
    /// A string member of a document, "" when absent.
    /// </summary>
    public static string Str(this JsonNode node, string name) =>
        node?[name] is JsonValue value && value.TryGetValue(out string text) ? text : string.Empty;
}
