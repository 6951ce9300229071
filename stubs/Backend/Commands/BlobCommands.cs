// Part of the backend stand-in: files saved with a copy of what they replace, and put back.
using System.Text.Json.Nodes;

namespace Backend;

public static partial class Commands
{
    public static JsonObject SaveWithSnapshotRequestCommand(JsonObject c, Store s)
    {
        var path = c.Str("path");
        if (c["file"] == null || path == string.Empty)
        {
            return Fail("No file to save.");
        }

        var snapshot = string.Empty;
        if (File.Exists(s.BlobPath(path)))
        {
            snapshot = $"snapshots/{Guid.NewGuid():N}";
            Directory.CreateDirectory(Path.GetDirectoryName(s.BlobPath(snapshot))!);
            File.Copy(s.BlobPath(path), s.BlobPath(snapshot));
        }

        s.WriteBlob(path, c["file"]);
        return Ok(("file", new JsonObject { ["uri"] = path, ["snapshotUri"] = snapshot }));
    }

    public static JsonObject RestoreSnapshotsRequestCommand(JsonObject c, Store s)
    {
        foreach (var blob in c["snapshots"]?.AsArray().OfType<JsonObject>() ?? [])
        {
            if (blob.Str("snapshotUri") == string.Empty)
            {
                File.Delete(s.BlobPath(blob.Str("uri")));
            }
            else
            {
                File.Copy(s.BlobPath(blob.Str("snapshotUri")), s.BlobPath(blob.Str("uri")), true);
            }
        }

        return Ok();
    }
}
