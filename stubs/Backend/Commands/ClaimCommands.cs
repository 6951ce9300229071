// Part of the backend stand-in: the plan's PDF, credit claims and their auditor communications.
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;

namespace Backend;

public static partial class Commands
{
    /// <summary>
    /// The plan as a PDF: its title and status, then each section with its status and its plain values.
    /// </summary>
    public static JsonObject PdrpPlanRequestCommand(JsonObject c, Store s)
    {
        var plan = s.Find("pdrps", p => p.Str("id") == c.Str("id") && p.Str("projectPeriodId") == c.Str("projectPeriodId"));
        if (plan == null)
        {
            return Fail("PDRP not found.");
        }

        var project = s.Find("projects", p => p.Str("id") == plan.Str("projectId"));
        var lines = new List<(string Text, bool Heading)>
        {
            ($"Project Design and Review Plan{(c["isDraft"]?.GetValue<bool>() == true ? " (draft)" : string.Empty)}", true),
            ($"Project: {project.Str("title")}", false),
            ($"Status: {plan.Str("status")}", false),
        };
        foreach (var (name, section) in plan.Where(p => p.Value is JsonObject))
        {
            lines.Add((Words(name), true));
            lines.AddRange(Values(section, string.Empty).Select(v => (v, false)));
        }

        using var document = new PdfDocument();
        XGraphics graphics = null;
        var y = 0.0;
        var heading = new XFont("DejaVu Sans", 14, XFontStyle.Bold);
        var text = new XFont("DejaVu Sans", 10);
        foreach (var (line, isHeading) in lines.SelectMany(l => Wrap(l.Text, 95).Select(part => (part, l.Heading))))
        {
            if (graphics == null || y > 800)
            {
                graphics?.Dispose();
                graphics = XGraphics.FromPdfPage(document.AddPage());
                y = 50;
            }

            y += isHeading ? 24 : 14;
            graphics.DrawString(line, isHeading ? heading : text, XBrushes.Black, 50, y);
        }

        graphics?.Dispose();
        using var pdf = new MemoryStream();
        document.Save(pdf, false);
        return Ok(("files", new JsonArray(Convert.ToBase64String(pdf.ToArray()))));
    }

    private static string Words(string name)
    {
        var words = Regex.Replace(name, "(?<=[a-z])(?=[A-Z])", " ");
        return char.ToUpper(words[0]) + words[1..];
    }

    private static IEnumerable<string> Values(JsonNode node, string path) => node switch
    {
        JsonObject o => o.SelectMany(p => Values(p.Value, path.Length == 0 ? Words(p.Key) : $"{path} / {Words(p.Key)}")),
        JsonArray a => a.SelectMany((item, i) => Values(item, $"{path} {i + 1}")),
        JsonValue v when v.ToString().Length > 0 => [$"{path}: {v}"],
        _ => [],
    };

    private static IEnumerable<string> Wrap(string line, int width)
    {
        for (var start = 0; start < line.Length; start += width)
        {
            yield return line.Substring(start, Math.Min(width, line.Length - start));
        }
    }

    /// <summary>
    /// Counts the claims: the next readable id.
    /// </summary>
    public static JsonObject GenerateClaimCounterRequestCommand(JsonObject c, Store s)
    {
        var counter = s.Find("counters", n => n.Str("id") == "creditClaims");
        if (counter == null)
        {
            s["counters"].Add(counter = new JsonObject { ["id"] = "creditClaims", ["value"] = 0 });
        }

        counter["value"] = counter["value"]!.GetValue<int>() + 1;
        return Ok(("content", $"CLM-{counter["value"]!.GetValue<int>():D4}"));
    }

    public static JsonObject CreateCreditClaimRequestCommand(JsonObject c, Store s)
    {
        var claim = c["creditClaim"]!.DeepClone().AsObject();
        claim["projectPeriodId"] = c.Str("projectPeriodId");
        claim["pdrpId"] = c.Str("pdrpId");
        s["creditClaims"].Add(claim);
        return Ok();
    }

    public static JsonObject GetAuditorCommunicationsRequestCommand(JsonObject c, Store s) =>
        Ok(("auditorCommunications", new JsonArray(s.All("auditorCommunications")
            .Where(a => a.Str("creditClaimId") == c.Str("creditClaimId")).Select(a => a.DeepClone()).ToArray())));

    /// <summary>
    /// Sends the reply (with the draft's attachments when it is the draft that is sent), keeps it as the draft,
    /// or drops the draft. A closed communication takes no more replies.
    /// </summary>
    public static JsonObject EditAuditorCommunicationRequestCommand(JsonObject c, Store s)
    {
        var communication = s.Find("auditorCommunications", a => a.Str("id") == c.Str("id"));
        if (communication == null)
        {
            return Fail("Communication not found.");
        }

        if (communication.Str("status") == "closed")
        {
            return Fail("The communication is closed.");
        }

        var action = c.Str("action");
        var attachments = action is "sendDraft" or "saveDraft"
            ? c["draftAttachments"]?.AsArray().Select(a => a.GetValue<string>()).ToList() ?? new()
            : new List<string>();
        foreach (var file in c["files"]?.AsArray() ?? new JsonArray())
        {
            var path = $"claims/{communication.Str("creditClaimId")}/communications/{communication.Str("id")}/{Path.GetFileName(file.Str("name"))}";
            s.WriteBlob(path, file);
            attachments.Add(path);
        }

        if (action is "send" or "sendDraft")
        {
            communication["messages"] ??= new JsonArray();
            communication["messages"]!.AsArray().Add(new JsonObject
            {
                ["isAuditor"] = c["isAuditor"]?.GetValue<bool>() ?? false,
                ["message"] = c.Str("message"),
                ["sentAt"] = DateTime.UtcNow,
                ["attachments"] = new JsonArray(attachments.Select(a => (JsonNode)a).ToArray()),
            });
        }

        communication["pmDraft"] = action == "saveDraft"
            ? new JsonObject
            {
                ["message"] = c.Str("message"),
                ["attachments"] = new JsonArray(attachments.Select(a => (JsonNode)a).ToArray()),
                ["lastEdited"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
            }
            : new JsonObject { ["lastEdited"] = 0 };
        return Ok(("auditorCommunication", communication));
    }
}
