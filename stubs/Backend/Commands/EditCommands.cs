// Part of the backend stand-in: section edits of PINs, PDRPs and projects, and the plans' change records.
using System.Text.Json.Nodes;

namespace Backend;

public static partial class Commands
{
    public static JsonObject EditPinRequestCommand(JsonObject c, Store s) => Edit(s, "pins", c);

    public static JsonObject EditPdrpRequestCommand(JsonObject c, Store s) => Edit(s, "pdrps", c);

    public static JsonObject EditProjectRequestCommand(JsonObject c, Store s)
    {
        var projects = s["projects"];
        var index = projects.IndexOf(s.Find("projects", p => p.Str("id") == c["project"].Str("id")));
        if (index < 0)
        {
            return Fail("Project not found.");
        }

        projects[index] = c["project"]!.DeepClone();
        return Ok();
    }

    public static JsonObject CreatePDRPChangeRecordRequestCommand(JsonObject c, Store s)
    {
        var record = c["changeRecord"]!.DeepClone();
        record["id"] = Guid.NewGuid().ToString();
        s["pdrpChangeRecords"].Add(record);
        return Ok();
    }

    /// <summary>
    /// Sets the command's Data.Value at its Section, a "/"-path of camelCase names into the document, or at
    /// position Index of the list there.
    /// </summary>
    private static JsonObject Edit(Store s, string collection, JsonObject c)
    {
        var document = s.Find(collection, d => d.Str("id") == c.Str("id"));
        if (document == null)
        {
            return Fail("Document not found.");
        }

        var section = c.Str("section");
        var index = c["index"]?.GetValue<int?>();
        if (c["data"].Str("key") == "ProjectAreaField")
        {
            // One field of a project area (sent as "projectArea/field" or "projectArea/fields"): set at Index, else added.
            section = "projectArea/fields";
            index ??= int.MaxValue;
        }

        SetPath(document, section, c["data"]?["value"]?.DeepClone(), index);
        if (c["isResetProjectContract"]?.GetValue<bool>() == true && document["mrvContract"] is JsonObject contract)
        {
            // The signed PIN no longer shows what the PIN says: the owner signs it again before it can be approved.
            contract["pin"] = string.Empty;
            contract["pinStatus"] = string.Empty;
            contract["pinUploadedAt"] = 0;
            contract["status"] = string.Empty;
        }

        document["updatedAt"] = DateTime.UtcNow.ToString("O");
        return Ok();
    }

    public static void SetPath(JsonObject document, string path, JsonNode value, int? index = null)
    {
        var names = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
        var node = document;
        foreach (var name in names[..^1])
        {
            node = node[name] as JsonObject ?? (JsonObject)(node[name] = new JsonObject());
        }

        if (index is not int position)
        {
            node[names[^1]] = value;
            return;
        }

        var list = node[names[^1]] as JsonArray ?? (JsonArray)(node[names[^1]] = new JsonArray());
        if (position < list.Count)
        {
            list[position] = value;
        }
        else
        {
            list.Add(value);
        }
    }
}
