using System.IO.Compression;
using Bunit;
using BrideNex.Program.Manager.Client.Pages.PDRP;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using Zaldetor.Model.Measurements;
using Zaldetor.Model.Projects;
using Zaldetor.Model.Projects.PDRP;

namespace ProgramManager.Tests;

/// <summary>
/// Renders the measurement views over two seeded measurements, North (m-1) and South (m-2). Every
/// number asserted below comes from the areas and totals given to Measurement.
/// </summary>
public class MeasurementTests : PortalTest
{
    // 40468.564224 m² is 10 acres. North: 10 acres, (10-1)*44/12 = 33 t CO2e; South: 5 acres, (4-1)*44/12 = 11.
    private static object Measurement(string id, string field, double area, double total, object zone = null) => new
    {
        id,
        projectPeriodId = "period-2",
        fieldName = field,
        zone = zone ?? new { computedArea = area },
        parts = new[] { new { id = "part-1" }, new { id = "part-2" } },
        results = new[] { new { total30cm = total, total30cmError = 1.0 } },
    };

    private static object Square(double lng, double lat, double size) => new
    {
        type = "Polygon",
        coordinates = new[] { new[] { new[] { lng, lat }, new[] { lng + size, lat }, new[] { lng + size, lat + size }, new[] { lng, lat + size }, new[] { lng, lat } } },
    };

    /// <summary>
    /// Score c-2 belongs to another plan, so a view filtered by plan id must show only c-1.
    /// </summary>
    private static Dictionary<string, object> Data() => new()
    {
        ["users"] = new[] { User("pm-1", "Paula Manager") },
        ["pdrps"] = new[] { new { id = "pdrp-2b", projectPeriodId = "period-2", status = "inProgress" } },
        ["measurements"] = new[]
        {
            Measurement("m-1", "North", 40468.564224, 10, new
            {
                computedArea = 40468.564224,
                boundaries = Square(-60.96, -34.60, 0.01),
                excludedArea = new[] { new { boundaries = Square(-60.957, -34.597, 0.002) } },
            }),
            Measurement("m-2", "South", 20234.282112, 4),
        },
        ["carbonIntensityScores"] = new[]
        {
            new { id = "c-1", pdrpId = "pdrp-2b", fieldName = "North", crop = "Soybean", year = 2025, score = 212.6 },
            new { id = "c-2", pdrpId = "pdrp-other", fieldName = "North", crop = "Maize", year = 2025, score = 99.0 },
        },
    };

    private readonly BunitJSModuleInterop download;

    public MeasurementTests() : base(Data())
    {
        // Calls to the download module's "save" are recorded here, so a test can read the file
        // name and zip bytes the page handed over.
        download = JSInterop.SetupModule("./_content/BlazorDownloadFile/download.js");
        var store = Backend.Services.GetRequiredService<Backend.Store>();
        foreach (var id in new[] { "m-1", "m-2" })
        {
            // Two sample rows give two points on the map. A test that checks for no points
            // overwrites this file before rendering.
            Blob(store, $"measurements/{id}/carbon.csv", "SampleId,Latitude,Longitude,SocPercent\nS1,-34.595,-60.955,2.1\nS2,-34.594,-60.954,1.9\n");
            foreach (var part in new[] { 1, 2 })
            {
                // Part ids match the parts list in Measurement, so each part gets one path. The
                // triple-dollar raw string keeps the JSON braces literal, and only the part number
                // is filled in, giving latitudes -34.591 and -34.592.
                Blob(store, $"measurements/{id}/parts/part-{part}/path.geojson",
                    $$$"""{"type":"FeatureCollection","features":[{"type":"Feature","geometry":{"type":"LineString","coordinates":[[-60.959,-34.59{{{part}}}],[-60.951,-34.59{{{part}}}]]}}]}""");
            }
        }
    }

    private static void Blob(Backend.Store store, string path, string text)
    {
        // BlobPath nests the file under per-measurement directories, which must exist before
        // writing.
        Directory.CreateDirectory(Path.GetDirectoryName(store.BlobPath(path)));
        File.WriteAllText(store.BlobPath(path), text);
    }

    private static ProjectDesignReviewPlan Plan(params string[] measurements) => new()
    {
        Id = "pdrp-2b",
        ProjectPeriodId = "period-2",
        Status = "inProgress",
        MajorVersion = 1,
        MinorVersion = 2,
        BaselineMeasurements = measurements.Select(id => new MeasurementReference { Id = id }).ToList(),
    };

    private IRenderedComponent<MeasurementView> RenderMeasurements(params string[] measurements) =>
        Render<MeasurementView>(p => p
            .Add(v => v.ProjectDesignReviewPlan, Plan(measurements))
            .Add(v => v.Project, new Project { TitleComponents = new() { Entity = "Pampas Agro" } }));

    private (string Name, byte[] Bytes) Saved(int index = 0)
    {
        // Indexing throws until the page has called "save" at least index+1 times, which is why
        // callers wrap Saved in Eventually.
        var call = download.Invocations["save"][index];
        return ((string)call.Arguments[0], (byte[])call.Arguments[1]);
    }

    private static string[] ZipEntries(byte[] bytes) =>
        new ZipArchive(new MemoryStream(bytes)).Entries.Select(e => e.FullName).Order().ToArray();

    private void ClickButton(IRenderedComponent<MeasurementView> cut, string text) =>
        cut.WaitForAssertion(() => cut.FindAll("button").Last(b => b.TextContent.Contains(text)).Click());

    [Fact]
    public void BaselineMeasurementsShowTotalsAndDownloadAllResults()
    {
        var cut = RenderMeasurements("m-1", "m-2");
        // Measurements load asynchronously, so this waits up to ten seconds for both rows.
        cut.WaitForAssertion(() => Assert.Equal(["North", "South"], cut.FindAll("tbody tr td:first-child").Select(td => td.TextContent)), TimeSpan.FromSeconds(10));

        var summary = cut.FindAll(".center-content-vertical").Select(r => r.TextContent).ToList();
        // Label and value are joined without a space. 15 is North's 10 acres plus South's 5.
        Assert.Contains("Total project area (acres)15", summary);
        // 44 is North's 33 plus South's 11.
        Assert.Contains("CO2e tonnes in upper 30 cm44", summary);

        ClickButton(cut, "Download ALL Results");

        Eventually(() => Assert.Equal("All results.zip", Saved().Name));
        // Folders inside the archive are named by field name, not by measurement id.
        Assert.Equal(
            ["North/carbon.csv", "North/parts/part-1/path.geojson", "North/parts/part-2/path.geojson",
             "South/carbon.csv", "South/parts/part-1/path.geojson", "South/parts/part-2/path.geojson"],
            ZipEntries(Saved().Bytes));
    }

    [Fact]
    public void PlanWithoutMeasurementsShowsNoRecordsAndTheFailedDownloadAToast()
    {
        // With no measurements, the download has nothing to zip. It must show a toast and never
        // call "save".
        var cut = RenderMeasurements();
        Assert.Contains("No Records Found!", cut.Markup);

        ClickButton(cut, "Download ALL Results");

        Eventually(() => Assert.Contains(Services.GetRequiredService<ISnackbar>().ShownSnackbars, s => s.Message == "Cannot download all files"));
        Assert.Empty(download.Invocations["save"]);
    }

    [Fact]
    public void AnotherPlanWithoutMeasurementsShowsNoneOfTheEarlierOnes()
    {
        var cut = RenderMeasurements("m-1", "m-2");
        cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll("tbody tr").Count), TimeSpan.FromSeconds(10));

        // Re-rendering with an empty plan must drop the earlier rows, and the area total must fall
        // back to 0.
        cut.Render(p => p.Add(v => v.ProjectDesignReviewPlan, Plan()));

        cut.WaitForAssertion(() => Assert.Contains("No Records Found!", cut.Markup));
        Assert.Contains("Total project area (acres)0", cut.FindAll(".center-content-vertical").Select(r => r.TextContent));
    }

    private IRenderedComponent<MeasurementView> OpenDrawer(IRenderedComponent<MeasurementView> cut, string field)
    {
        // Single fails if the field name appears in more than one row.
        cut.WaitForAssertion(() => cut.FindAll("tbody tr").Single(r => r.TextContent.Contains(field)).QuerySelector("button").Click());
        cut.WaitForAssertion(() => Assert.True(cut.FindComponent<MudDrawer>().Instance.Open), TimeSpan.FromSeconds(10));
        return cut;
    }

    [Fact]
    public void ViewOpensTheDrawerWithTheMeasurementItsMapAndItsResults()
    {
        var cut = RenderMeasurements("m-1", "m-2");
        cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll("tbody tr").Count), TimeSpan.FromSeconds(10));

        OpenDrawer(cut, "North");

        var drawer = cut.FindComponent<MeasurementsViewDrawer>();
        Assert.Contains("Pampas Agro V1.2 / Baseline Measurements / North", drawer.Markup);
        // Whitespace is stripped because label and value are rendered in separate elements.
        var rows = drawer.FindAll(".center-content-vertical").Select(r => string.Concat(r.TextContent.Where(c => !char.IsWhiteSpace(c)))).ToList();
        Assert.Equal(["FieldNameNorth", "FieldArea(acres)10", "CO2etonnesinupper30cm33"], rows);
        // The zone and its excluded area, one scan path per part, one point per CSV row.
        drawer.WaitForAssertion(() =>
        {
            Assert.Equal(2, drawer.FindAll("#map polygon").Count);
            Assert.Equal(2, drawer.FindAll("#map polyline").Count);
            Assert.Equal(2, drawer.FindAll("#map circle").Count);
        }, TimeSpan.FromSeconds(10));

        drawer.WaitForAssertion(() => drawer.FindAll("button").Single(b => b.TextContent.Contains("Download Results")).Click());
        Eventually(() => Assert.Equal("North Results.zip", Saved().Name));
        Assert.Equal(["North/carbon.csv", "North/parts/part-1/path.geojson", "North/parts/part-2/path.geojson"], ZipEntries(Saved().Bytes));

        drawer.WaitForAssertion(() => drawer.Find("button[aria-label=close]").Click());
        cut.WaitForAssertion(() => Assert.False(cut.FindComponent<MudDrawer>().Instance.Open));
    }

    [Fact]
    public void AnotherMeasurementsMapDrawsOnlyItsOwnShapes()
    {
        var cut = RenderMeasurements("m-1", "m-2");
        cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll("tbody tr").Count), TimeSpan.FromSeconds(10));
        OpenDrawer(cut, "North");
        var drawer = cut.FindComponent<MeasurementsViewDrawer>();
        // The zone is drawn last.
        drawer.WaitForAssertion(() => Assert.Equal(2, drawer.FindAll("#map polygon").Count), TimeSpan.FromSeconds(10));

        // Closing North and opening South must clear North's zone, paths and points from the map.
        drawer.WaitForAssertion(() => drawer.Find("button[aria-label=back]").Click());
        cut.WaitForAssertion(() => Assert.False(cut.FindComponent<MudDrawer>().Instance.Open));
        OpenDrawer(cut, "South");

        // South has no zone: its two paths and two points only, none of North's shapes.
        drawer.WaitForAssertion(() =>
        {
            Assert.Empty(drawer.FindAll("#map polygon"));
            Assert.Equal(2, drawer.FindAll("#map polyline").Count);
            Assert.Equal(2, drawer.FindAll("#map circle").Count);
        }, TimeSpan.FromSeconds(10));
    }

    [Theory]
    [InlineData("")]
    [InlineData("Latitude,Longitude\nnot measured,-60.955\n")]
    public void AnEmptyOrUnreadableCarbonFileLeavesOnlyThePointsOffTheMap(string csv)
    {
        // This overwrites m-1's carbon file before the page reads it. The inputs are an empty file
        // and a row whose latitude is not a number.
        Blob(Backend.Services.GetRequiredService<Backend.Store>(), "measurements/m-1/carbon.csv", csv);
        var cut = RenderMeasurements("m-1");
        cut.WaitForAssertion(() => Assert.Single(cut.FindAll("tbody tr")), TimeSpan.FromSeconds(10));

        OpenDrawer(cut, "North");

        var drawer = cut.FindComponent<MeasurementsViewDrawer>();
        drawer.WaitForAssertion(() =>
        {
            Assert.Equal(2, drawer.FindAll("#map polygon").Count);
            Assert.Equal(2, drawer.FindAll("#map polyline").Count);
            Assert.Empty(drawer.FindAll("#map circle"));
            // Loading must still finish when no point can be read, leaving no spinner.
            Assert.Empty(drawer.FindAll(".mud-progress-circular"));
        }, TimeSpan.FromSeconds(10));
    }

    [Theory]
    [InlineData("inProgress", "owner", true)]
    [InlineData("inProgress", "reviewer", false)]
    [InlineData("approved", "owner", false)]
    public void CarbonIntensityScoresOfThePlanAreEditableOnlyByAManagerBeforeApproval(string status, string role, bool editable)
    {
        // Plan() has no measurements. Scores are matched by plan id "pdrp-2b", so only c-1 shows.
        var plan = Plan();
        plan.Status = status;

        var cut = Render<CarbonIntensityScoreView>(p => p.Add(v => v.ProjectDesignReviewPlan, plan).Add(v => v.PmRole, role));

        cut.WaitForAssertion(() => Assert.Single(cut.FindAll("tbody tr")), TimeSpan.FromSeconds(10));
        Assert.Contains("Soybean", cut.Find("tbody tr").TextContent);
        var input = cut.Find("tbody tr input");
        Assert.Equal("212.6", input.GetAttribute("value"));
        Assert.Equal(!editable, input.HasAttribute("readonly"));
    }
}
