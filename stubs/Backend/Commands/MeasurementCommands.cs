// Part of the backend stand-in: the measurements of the plans, their files and the carbon intensity scores.
using System.IO.Compression;
using System.Text.Json.Nodes;

namespace Backend;

public static partial class Commands
{
    /// <summary>
    /// The measurements of the given ids, in that order; ids not held are left out.
    /// </summary>
    public static JsonObject GetMeasurementsByIdsRequestCommand(JsonObject c, Store s) =>
        Ok(("measurements", new JsonArray(c["measurementId"]!.AsArray()
            .Select(id => s.Find("measurements", m => m.Str("id") == (string)id))
            .Where(m => m != null)
            .Select(m => m.DeepClone())
            .ToArray())));

    public static JsonObject GetMeasurementFileRequestCommand(JsonObject c, Store s) => GetFileContentRequestCommand(c, s);

    /// <summary>
    /// One ZIP of every file of the measurements (measurements/&lt;id&gt;/...), each under a folder named after its field.
    /// </summary>
    public static JsonObject DownloadAllResultsMapsRequestCommand(JsonObject c, Store s)
    {
        var measurements = c["ids"]!.AsArray().Select(id => s.Find("measurements", m => m.Str("id") == (string)id)).ToList();
        if (measurements.Count == 0 || measurements.Contains(null))
        {
            return Fail("Measurement not found.");
        }

        using var zip = new MemoryStream();
        using (var archive = new ZipArchive(zip, ZipArchiveMode.Create))
        {
            foreach (var measurement in measurements)
            {
                var folder = s.BlobPath($"measurements/{measurement.Str("id")}");
                if (!Directory.Exists(folder))
                {
                    continue;
                }

                foreach (var file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                {
                    archive.CreateEntryFromFile(file, $"{measurement.Str("fieldName")}/{Path.GetRelativePath(folder, file).Replace('\\', '/')}");
                }
            }
        }

        return Ok(("content", Convert.ToBase64String(zip.ToArray())));
    }

    public static JsonObject GetCarbonIntensityScoresRequestCommand(JsonObject c, Store s) =>
        s.Find("pdrps", p => p.Str("id") == c.Str("pdrpId")) == null
            ? Fail("PDRP not found.")
            : Ok(("carbonIntensityScores", new JsonArray(s.All("carbonIntensityScores")
                .Where(score => score.Str("pdrpId") == c.Str("pdrpId"))
                .Select(score => score.DeepClone())
                .ToArray())));
}
