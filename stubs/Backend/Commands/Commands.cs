// Part of the backend stand-in: each public method is the work of the command of its name.
using System.Text.Json.Nodes;

namespace Backend;

public static partial class Commands
{
    public static JsonObject Ok(params (string Name, JsonNode Value)[] payload)
    {
        var result = new JsonObject { ["isSuccess"] = true, ["message"] = string.Empty };
        foreach (var (name, value) in payload)
        {
            result[name] = value?.DeepClone();
        }

        return result;
    }

    public static JsonObject Fail(string message) => new() { ["isSuccess"] = false, ["message"] = message };

    /// <summary>
    /// Ok with the document under the given name, or Fail when there is none.
    /// </summary>
    private static JsonObject Found(string name, JsonObject document, string missing) =>
        document == null ? Fail(missing) : Ok((name, document));

    public static JsonObject GetProgramManagerRequestCommand(JsonObject c, Store s) =>
        Found("user", s.Find("users", u => u.Str("objectId") == c.Str("objectId")), "User not found.");

    /// <summary>
    /// The projects the manager has access to, filtered by country, status and search text, newest first, one page.
    /// </summary>
    public static JsonObject GetProjectsForProjectManagerRequestCommand(JsonObject c, Store s)
    {
        var access = s.All("pmAccess").Where(a => a.Str("pmId") == c.Str("userId")).Select(a => a.Str("projectId")).ToHashSet();
        var status = c.Str("status").Replace(" ", string.Empty);
        var search = c.Str("searhText");
        var projects = s.All("projects")
            .Where(p => access.Contains(p.Str("id")))
            .Where(p => c.Str("country") == string.Empty || p.Str("country") == c.Str("country"))
            .Where(p => status == string.Empty || p.Str("status").Equals(status, StringComparison.OrdinalIgnoreCase))
            .Where(p => search == string.Empty || new[] { p.Str("title"), p.Str("readableId"), p["projectOwner"].Str("name") }
                .Any(t => t.Contains(search, StringComparison.OrdinalIgnoreCase)))
            .OrderByDescending(p => p.Str("updatedAt"))
            .ToList();
        var pageSize = c["pageSize"]?.GetValue<int>() is > 0 and var size ? size : 10;
        var page = projects.Skip((c["page"]?.GetValue<int>() ?? 0) * pageSize).Take(pageSize);
        return Ok(("projects", new JsonObject
        {
            ["data"] = new JsonArray(page.Select(p => p.DeepClone()).ToArray()),
            ["totalCount"] = projects.Count,
        }));
    }

    public static JsonObject GetProjectRequestCommand(JsonObject c, Store s) =>
        Found("project", s.Find("projects", p => p.Str("id") == c.Str("projectId")
            && (c.Str("projectOwnerId") == string.Empty || p.Str("partitionId") == c.Str("projectOwnerId"))), "Project not found.");

    public static JsonObject GetPINForProjectRequestCommand(JsonObject c, Store s) =>
        Found("projectInterestNote", s.Find("pins", p => p.Str("projectId") == c.Str("projectId")), "PIN not found.");

    public static JsonObject GetPINRequestCommand(JsonObject c, Store s) =>
        Found("projectInterestNote", s.Find("pins", p => p.Str("id") == c.Str("id") && p.Str("projectId") == c.Str("projectId")), "PIN not found.");

    public static JsonObject GetProjectPeriodRequestCommand(JsonObject c, Store s) =>
        Found("projectPeriod", s.All("projectPeriods").LastOrDefault(p => p.Str("projectId") == c.Str("projectId")), "Project period not found.");

    /// <summary>
    /// The period's current plan: the last one that is not rejected.
    /// </summary>
    public static JsonObject GetPdrpForProjectRequestCommand(JsonObject c, Store s) =>
        Found("pdrp", s.All("pdrps").LastOrDefault(p => p.Str("projectPeriodId") == c.Str("projectPeriodId")
            && p.Str("projectId") == c.Str("projectId") && p.Str("status") != "rejected"), "PDRP not found.");

    public static JsonObject GetPdrpByIdRequestCommand(JsonObject c, Store s) =>
        Found("pdrp", s.Find("pdrps", p => p.Str("id") == c.Str("pdrpId")), "PDRP not found.");

    public static JsonObject GetPdrpRequestCommand(JsonObject c, Store s) =>
        Found("pdrp", s.Find("pdrps", p => p.Str("id") == c.Str("id") && p.Str("projectPeriodId") == c.Str("partitionId")), "PDRP not found.");

    public static JsonObject GetProjectPMAccessRequestCommand(JsonObject c, Store s) =>
        Found("projectPMAccess", s.Find("pmAccess", a => a.Str("pmId") == c.Str("pmId") && a.Str("projectId") == c.Str("projectId")), "PM access not found.");

    public static JsonObject GetCreditClaimByProjectPeriodRequstCommand(JsonObject c, Store s) =>
        Found("creditClaim", s.Find("creditClaims", p => p.Str("projectPeriodId") == c.Str("projectPeriodId")), "Credit claim not found.");

    public static JsonObject GetFileContentRequestCommand(JsonObject c, Store s)
    {
        var path = s.BlobPath(c.Str("path"));
        return File.Exists(path) ? Ok(("content", Convert.ToBase64String(File.ReadAllBytes(path)))) : Fail("File not found.");
    }
}
