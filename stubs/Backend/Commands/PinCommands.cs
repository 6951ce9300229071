// Part of the backend stand-in: approving a PIN creates the project areas, the project period and the PDRP, and copies the PIN's files.
using System.Text.Json.Nodes;

namespace Backend;

public static partial class Commands
{
    public static JsonObject CreateProjectAreaRequestCommand(JsonObject c, Store s)
    {
        var area = c["projectAreaPart"]!.DeepClone().AsObject();
        if (s.Find("projectAreas", a => a.Str("id") == area.Str("id")) != null)
        {
            return Fail("The project area exists.");
        }

        area["projectOwnerId"] = c.Str("projectOwnerId");
        s["projectAreas"].Add(area);
        return Ok();
    }

    public static JsonObject DeleteProjectAreaRequestCommand(JsonObject c, Store s) =>
        Remove(s, "projectAreas", d => d.Str("id") == c.Str("id") && d.Str("projectOwnerId") == c.Str("projectOwnerId"));

    public static JsonObject CreateProjectPeriodRequestCommand(JsonObject c, Store s)
    {
        var period = c["projectPeriod"]!.DeepClone().AsObject();
        var project = s.Find("projects", p => p.Str("id") == period.Str("projectId"));
        if (project == null)
        {
            return Fail("Project not found.");
        }

        period["projectOwnerId"] = project.Str("partitionId");
        s["projectPeriods"].Add(period);
        return Ok(("projectPeriod", period));
    }

    public static JsonObject DeleteProjectPeriodRequestCommand(JsonObject c, Store s) =>
        Remove(s, "projectPeriods", d => d.Str("id") == c.Str("id") && d.Str("projectId") == c.Str("projectId"));

    /// <summary>
    /// Copies every file under the PIN's folder to the same place under the PDRP's folder.
    /// </summary>
    public static JsonObject CopyPinToPdrpRequestCommand(JsonObject c, Store s)
    {
        var pin = $"projects/{c.Str("projectId")}/pins/{c.Str("pinId")}";
        var pdrp = $"projects/{c.Str("projectId")}/periods/{c.Str("projectPeriodId")}/pdrps/{c.Str("pdrpId")}";
        var files = new JsonObject();
        if (Directory.Exists(s.BlobPath(pin)))
        {
            foreach (var file in Directory.GetFiles(s.BlobPath(pin), "*", SearchOption.AllDirectories))
            {
                var relative = Path.GetRelativePath(s.BlobPath(pin), file).Replace('\\', '/');
                var target = s.BlobPath($"{pdrp}/{relative}");
                Directory.CreateDirectory(Path.GetDirectoryName(target)!);
                File.Copy(file, target, true);
                files[$"{pin}/{relative}"] = $"{pdrp}/{relative}";
            }
        }

        return Ok(("files", files));
    }

    public static JsonObject CreatePdrpRequestCommand(JsonObject c, Store s)
    {
        var pdrp = c["pdrp"]!.DeepClone().AsObject();
        if (s.Find("projectPeriods", p => p.Str("id") == pdrp.Str("projectPeriodId")) == null)
        {
            return Fail("Project period not found.");
        }

        pdrp["updatedAt"] = DateTime.UtcNow.ToString("O");
        s["pdrps"].Add(pdrp);
        return Ok(("pdrp", pdrp));
    }

    public static JsonObject DeletePdrpRequestCommand(JsonObject c, Store s) =>
        Remove(s, "pdrps", d => d.Str("id") == c.Str("id") && d.Str("projectPeriodId") == c.Str("projectPeriodId"));

    public static JsonObject GetAuditorsRequestCommand(JsonObject c, Store s) =>
        Ok(("users", new JsonArray(s.All("auditors").Select(a => a.DeepClone()).ToArray())));

    private static JsonObject Remove(Store s, string collection, Func<JsonObject, bool> match)
    {
        var document = s.Find(collection, match);
        if (document == null)
        {
            return Fail("Document not found.");
        }

        s[collection].Remove(document);
        return Ok();
    }
}
