// Part of the backend stand-in: deleting files and snapshots, and zipping a field's boundary files.
using System.IO.Compression;
using System.Text.Json.Nodes;

namespace Backend;

public static partial class Commands
{
    public static JsonObject DeleteBlobsRequestCommand(JsonObject c, Store s)
    {
        foreach (var blob in Paths(c["blobs"]))
        {
            File.Delete(s.BlobPath(blob));
        }

        return Ok();
    }

    public static JsonObject DeleteSnapshotsRequestCommand(JsonObject c, Store s)
    {
        foreach (var snapshot in c["snapshots"]?.AsArray().Select(b => b.Str("snapshotUri")).Where(p => p != string.Empty) ?? [])
        {
            File.Delete(s.BlobPath(snapshot));
        }

        return Ok();
    }

    /// <summary>
    /// The boundary files under Boundaries/ and the excluded-area files under Excluded/ of one ZIP.
    /// </summary>
    public static JsonObject GetAreaBoundariesDocumentsRequestCommand(JsonObject c, Store s)
    {
        using var zip = new MemoryStream();
        using (var archive = new ZipArchive(zip, ZipArchiveMode.Create))
        {
            foreach (var (folder, paths) in new[] { ("Boundaries", c["boundaries"]), ("Excluded", c["excluded"]) })
            {
                foreach (var path in Paths(paths))
                {
                    if (!File.Exists(s.BlobPath(path)))
                    {
                        return Fail($"File not found: {path}");
                    }

                    archive.CreateEntryFromFile(s.BlobPath(path), $"{folder}/{Path.GetFileName(path)}");
                }
            }
        }

        return Ok(("content", Convert.ToBase64String(zip.ToArray())));
    }

    private static IEnumerable<string> Paths(JsonNode list) =>
        list?.AsArray().Select(p => p?.GetValue<string>()).Where(p => !string.IsNullOrEmpty(p)) ?? [];
}
