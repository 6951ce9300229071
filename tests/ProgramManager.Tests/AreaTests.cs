using System.IO.Compression;
using System.Text;
using System.Text.Json.Nodes;
using Backend;
using Bunit;
using BrideNex.Commons.Client.Commands;
using BrideNex.Shared.Constants;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using Pdrp = BrideNex.Program.Manager.Client.Pages.PDRP;
using Pin = BrideNex.Program.Manager.Client.Pages.PIN;

namespace ProgramManager.Tests;

/// <summary>
/// The area sections of PIN pin-1 and plan pdrp-1: field f-1 with its documents, boundary and excluded file, field f-2.
/// </summary>
public class AreaTests : PortalTest
{
    /// <summary>
    /// Every seeded blob lives under this folder and holds its own file name as content, so a read
    /// shows which file ended up where.
    /// </summary>
    private const string Folder = "projects/p-1/area";

    /// <summary>
    /// Longer than bUnit's default wait, for renders that wait on the backend.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    /// <summary>
    /// The PIN and the plan get the same area. The reported areas add up to 120 + 80 = 200, which
    /// approving ownership stores as the total area.
    /// </summary>
    private static object Area(string status) => new
    {
        ownershipStatus = status, boundariesStatus = status, displayUnit = "acres", boundaries = $"{Folder}/application.zip",
        fields = new object[]
        {
            new
            {
                // f-1 has one boundary and one excluded file, and f-2 has no excluded file. The
                // zip and delete tests rely on that difference.
                id = "f-1", fieldName = "North Field", reportedArea = 120, ownershipDocuments = $"{Folder}/own.pdf", permissionDocument = $"{Folder}/perm.pdf",
                boundaries = new[] { new { source = $"{Folder}/north.geojson" } }, excluded = new[] { new { source = $"{Folder}/pond.geojson" } },
            },
            new
            {
                id = "f-2", fieldName = "South Field", reportedArea = 80, ownershipDocuments = $"{Folder}/own.pdf", permissionDocument = $"{Folder}/perm.pdf",
                boundaries = new[] { new { source = $"{Folder}/south.geojson" } }, excluded = Array.Empty<object>(),
            },
        },
    };

    /// <summary>
    /// Each collection holds exactly one document, which is what StoredArea's Single() needs.
    /// </summary>
    private static Dictionary<string, object> Data() => new()
    {
        ["users"] = new[] { User("pm-1", "Paula Manager") },
        ["projects"] = new[] { new { id = "p-1", partitionId = "own-1", title = "Prairie", titleComponents = new { entity = "Prairie" } } },
        ["pins"] = new[] { new { id = "pin-1", projectId = "p-1", projectOwnerId = "own-1", status = "inProgress", projectArea = Area("pending") } },
        ["pdrps"] = new[] { new { id = "pdrp-1", projectPeriodId = "period-1", projectId = "p-1", projectOwnerId = "own-1", status = "inProgress", projectArea = Area("pending") } },
    };

    private readonly BunitJSModuleInterop download;

    public AreaTests() : base(Data())
    {
        // Sets up the download module so that its "save" calls are recorded and read back by
        // Downloaded.
        download = JSInterop.SetupModule("./_content/BlazorDownloadFile/download.js");
        foreach (var name in new[] { "own.pdf", "perm.pdf", "north.geojson", "pond.geojson", "south.geojson", "application.zip" })
        {
            // The content equals the name, so "perm.pdf" as downloaded bytes proves the right blob
            // was sent.
            Blob($"{Folder}/{name}", name);
        }
    }

    private Store Store => Backend.Services.GetRequiredService<Store>();

    private void Blob(string path, string content)
    {
        // WriteAllText fails when the folder is missing, and nested blob paths start out absent.
        Directory.CreateDirectory(Path.GetDirectoryName(Store.BlobPath(path))!);
        File.WriteAllText(Store.BlobPath(path), content);
    }

    /// <summary>
    /// A missing blob gives null, so tests can assert that a file was deleted.
    /// </summary>
    private string ReadBlob(string path) => File.Exists(Store.BlobPath(path)) ? File.ReadAllText(Store.BlobPath(path)) : null;

    private JsonNode StoredArea(string collection) => Store.All(collection).Single()["projectArea"]!;

    private IEnumerable<string> Toasts => Services.GetRequiredService<ISnackbar>().ShownSnackbars.Select(s => s.Message);

    /// <summary>
    /// A view with what its layout hands it: the stored PIN (or plan, for a PDRP view), its project and the role.
    /// </summary>
    private IRenderedComponent<DynamicComponent> RenderView<TView>(string role = "owner", string documentId = null)
    {
        var mediator = Services.GetRequiredService<IMediator>();
        var parameters = new Dictionary<string, object>
        {
            ["Project"] = mediator.Send(new GetProjectRequestCommand { ProjectId = "p-1" }).Result.Data.Project, ["PmRole"] = role,
        };
        // PIN views take the note and PDRP views take the plan. A parameter the view does not
        // declare would make DynamicComponent throw.
        if (typeof(TView).Namespace!.EndsWith("PIN"))
        {
            var pin = mediator.Send(new GetPINRequestCommand { Id = "pin-1", ProjectId = "p-1" }).Result.Data.ProjectInterestNote;
            // Another id makes the view save to a note that is not stored, so the save fails on
            // purpose.
            pin.Id = documentId ?? pin.Id;
            parameters["ProjectInterestNote"] = pin;
        }
        else
        {
            parameters["ProjectDesignReviewPlan"] = mediator.Send(new GetPdrpRequestCommand { Id = "pdrp-1", PartitionId = "period-1" }).Result.Data.Pdrp;
        }

        // Rendered by type, as the layout does, so both namespaces' views share one helper.
        return Render<DynamicComponent>(p => p.Add(d => d.Type, typeof(TView)).Add(d => d.Parameters, parameters));
    }

    /// <summary>
    /// Retries until the button shows up. The index picks the n-th button with exactly this text,
    /// counted in render order.
    /// </summary>
    private static void Click(IRenderedComponent<DynamicComponent> cut, string text, int index = 0) =>
        cut.WaitForAssertion(() => cut.FindAll("button").Where(b => b.TextContent.Trim() == text).ElementAt(index).Click());

    /// <summary>
    /// The upload index is the position of the InputFile in render order. In the field form, 0 is
    /// boundaries and 1 is excluded.
    /// </summary>
    private static void Choose(IRenderedComponent<DynamicComponent> cut, int upload, string content, string name) =>
        cut.FindComponents<InputFile>()[upload].UploadFiles(InputFileContent.CreateFromText(content, name));

    private (string Name, byte[] Bytes) Downloaded(int index = 0)
    {
        // The index counts save calls in the order they were made. Argument 0 is the file name and
        // argument 1 is the bytes.
        var save = download.Invocations["save"].ElementAt(index);
        return ((string)save.Arguments[0], (byte[])save.Arguments[1]);
    }

    [Fact]
    public void PinOwnershipIsApprovedWithItsTime()
    {
        var cut = RenderView<Pin.ProjectAreaOwnershipView>();

        Click(cut, "Save / Approve");

        Eventually(() => Assert.Contains("Section was approved.", Toasts));
        var area = StoredArea("pins");
        Assert.Equal("approved", area.Str("ownershipStatus"));
        Assert.True(area["ownershipUpdatedAt"]!.GetValue<long>() > 0);
        Assert.Equal(200, area["totalArea"]!.GetValue<double>());
        Assert.Equal("pending", area.Str("boundariesStatus"));
    }

    [Fact]
    public void PdrpOwnershipDocumentsDownloadAndThePendingSectionIsApproved()
    {
        var cut = RenderView<Pdrp.ProjectAreaOwnershipView>();

        Click(cut, "Download usage permission documents", 1);
        Eventually(() => Assert.Equal("Prairie - Project Area Usage Permission Documents.pdf", Downloaded().Name));
        Assert.Equal("perm.pdf", Encoding.UTF8.GetString(Downloaded().Bytes));

        Click(cut, "Save / Approve");

        Eventually(() => Assert.Contains("Your updates were saved.", Toasts));
        Assert.Equal("approved", StoredArea("pdrps").Str("ownershipStatus"));
        Assert.True(StoredArea("pdrps")["ownershipUpdatedAt"]!.GetValue<long>() > 0);
    }

    [Fact]
    public void ForAReviewerTheAreaSectionsAreReadOnly()
    {
        // Both sections of both documents are checked, since each view applies the role on its
        // own.
        foreach (var cut in new[] { RenderView<Pin.ProjectAreaOwnershipView>("reviewer"), RenderView<Pdrp.ProjectAreaOwnershipView>("reviewer"),
                     RenderView<Pin.ProjectAreaBoundariesView>("reviewer"), RenderView<Pdrp.ProjectAreaBoundariesView>("reviewer") })
        {
            Assert.Contains("North Field", cut.Markup);
            Assert.Empty(cut.FindComponents<InputFile>());
            Assert.DoesNotContain(cut.FindAll("button"), b => b.TextContent.Contains("Save") || b.TextContent.Contains("Delete"));
            // Every input, not just the field name, must be read-only.
            Assert.All(cut.FindAll("input"), i => Assert.True(i.HasAttribute("readonly")));
        }
    }

    [Fact]
    public void SavingAFieldUploadsItsNewFilesAndStoresTheField()
    {
        var cut = RenderView<Pin.ProjectAreaBoundariesView>();

        // A new name puts the file at a new path under the note's field folder, instead of
        // overwriting the seeded blob.
        Choose(cut, 0, "new north", "north-2024.geojson");
        Click(cut, "Save field");

        Eventually(() => Assert.Contains("Your changes were submitted.", Toasts));
        var path = FilePathConstructor.GetProjectAreaBoundariesPath("p-1", "pin-1", "f-1", "north-2024.geojson");
        Assert.Equal("new north", ReadBlob(path));
        var field = StoredArea("pins")["fields"]![0]!;
        Assert.Equal(path, field["boundaries"]![0].Str("source"));
        // The excluded file was not replaced, so it keeps its seeded path.
        Assert.Equal($"{Folder}/pond.geojson", field["excluded"]![0].Str("source"));
        Assert.Equal("approved", StoredArea("pins").Str("boundariesStatus"));
    }

    [Fact]
    public void AFailedFieldSavePutsTheEarlierFilesBack()
    {
        // The upload lands on this path, so the save first overwrites the file that was already
        // there. After the failure that earlier content must come back.
        var path = FilePathConstructor.GetProjectAreaBoundariesPath("p-1", "pin-gone", "f-1", "north.geojson");
        Blob(path, "earlier north");
        var cut = RenderView<Pin.ProjectAreaBoundariesView>(documentId: "pin-gone");

        Choose(cut, 0, "new north", "north.geojson");
        Click(cut, "Save field");

        Eventually(() => Assert.Contains("We were unable to process your submission. Please, try later.", Toasts));
        // The snapshots are cleared after the toast shows, hence the retry. An absent folder
        // counts as empty too.
        Eventually(() => Assert.False(Directory.Exists(Store.BlobPath("snapshots")) && Directory.EnumerateFiles(Store.BlobPath("snapshots")).Any()));
        Assert.Equal("earlier north", ReadBlob(path));
        // The seeded boundary is left alone when the save fails.
        Assert.Equal("north.geojson", ReadBlob($"{Folder}/north.geojson"));
    }

    [Theory]
    [InlineData("pins")]
    [InlineData("pdrps")]
    public void AFieldSavedBesideAnIncompleteOneKeepsTheBoundariesStatus(string collection)
    {
        // Changes the seeded data held by the store before rendering, so only the boundaries
        // section is left to decide.
        StoredArea(collection)["ownershipStatus"] = "approved";
        var cut = collection == "pins" ? RenderView<Pin.ProjectAreaBoundariesView>() : RenderView<Pdrp.ProjectAreaBoundariesView>();

        // Input 0 is the first field's name.
        cut.FindAll("input")[0].Change("North Field West");
        // The added field has no files, and that keeps boundariesStatus pending even though the
        // first field saves.
        Click(cut, "Add field");
        Click(cut, "Save field");

        Eventually(() => Assert.Contains("You have successfully saved the \"North Field West\" field.", Toasts));
        Assert.Equal(("North Field West", "pending"), (StoredArea(collection)["fields"]![0].Str("fieldName"), StoredArea(collection).Str("boundariesStatus")));
    }

    [Fact]
    public void RevertingAFieldRestoresTheStoredOne()
    {
        var cut = RenderView<Pdrp.ProjectAreaBoundariesView>();

        cut.FindAll("input")[0].Change("Renamed");
        Click(cut, "Revert");

        cut.WaitForAssertion(() => Assert.Equal("North Field", cut.FindAll("input")[0].GetAttribute("value")), Wait);
        // Once nothing differs from the stored field, the Revert button goes away.
        Assert.Empty(cut.FindAll("button").Where(b => b.TextContent.Trim() == "Revert"));
        Assert.Equal("North Field", StoredArea("pdrps")["fields"]![0].Str("fieldName"));
    }

    [Fact]
    public void DeletingAFieldRemovesItAndItsFiles()
    {
        var cut = RenderView<Pdrp.ProjectAreaBoundariesView>();

        Click(cut, "Delete field");

        Eventually(() => Assert.Contains("Your updates were saved.", Toasts));
        Assert.Equal("f-2", StoredArea("pdrps")["fields"]!.AsArray().Single().Str("id"));
        Assert.Null(ReadBlob($"{Folder}/north.geojson"));
        Assert.Null(ReadBlob($"{Folder}/pond.geojson"));
        Assert.Equal("south.geojson", ReadBlob($"{Folder}/south.geojson"));
    }

    [Fact]
    public void SavingTheSectionStoresEveryFieldApproved()
    {
        var cut = RenderView<Pdrp.ProjectAreaBoundariesView>();

        cut.FindAll("input")[0].Change("North Field West");
        Click(cut, "Save");

        Eventually(() => Assert.Contains("Your updates were saved.", Toasts));
        var area = StoredArea("pdrps");
        Assert.Equal("approved", area.Str("boundariesStatus"));
        Assert.Equal(new[] { "North Field West", "South Field" }, area["fields"]!.AsArray().Select(f => f.Str("fieldName")));
        Eventually(() => Assert.Contains("North Field West", Store.All("pdrpChangeRecords").Single()["properties"]![0].Str("newValue")));
    }

    [Theory]
    [InlineData("Save field")]
    [InlineData("Save")]
    public void AFailedUploadOfAPdrpFieldPutsTheEarlierFilesBack(string save)
    {
        // Must be in place before the view renders.
        new BackendCalls("SaveWithSnapshotRequestCommand", 2).Between(Services);
        var path = FilePathConstructor.GetPdrpProjectAreaBoundariesPath("p-1", "period-1", "pdrp-1", "0", "north.geojson");
        Blob(path, "earlier north");
        var cut = RenderView<Pdrp.ProjectAreaBoundariesView>();

        Choose(cut, 0, "new north", "north.geojson");
        // Both uploads of the first field are chosen, so a failure partway through has earlier
        // files to put back.
        Choose(cut, 1, "new pond", "pond.geojson");
        Click(cut, save);

        Eventually(() =>
        {
            Assert.Contains("Failed to save the boundaries file.", Toasts);
            Assert.Equal("earlier north", ReadBlob(path));
            Assert.Empty(Directory.EnumerateFiles(Store.BlobPath("snapshots")));
        });
        // After the failure the form must become editable again.
        cut.WaitForAssertion(() => Assert.False(cut.FindAll("input")[0].HasAttribute("readonly")));
    }

    [Fact]
    public void AFieldWithIncompleteAreaInformationIsRefused()
    {
        var cut = RenderView<Pin.ProjectAreaBoundariesView>();

        Click(cut, "Add field");
        Click(cut, "Save");

        Eventually(() => Assert.Contains("Failed to save form. Please ensure area information for all farms and fields is complete.", Toasts));
        cut.WaitForAssertion(() => Assert.Contains("At least one boundary file is required.", cut.Markup));
        // Neither field is stored: the refusal happens before any write.
        Assert.Equal(2, StoredArea("pins")["fields"]!.AsArray().Count);
        Assert.Equal("pending", StoredArea("pins").Str("boundariesStatus"));
    }

    [Fact]
    public void ApplicationBoundariesAndAFieldsFilesDownloadAsZips()
    {
        var cut = RenderView<Pin.ProjectAreaBoundariesView>();

        Click(cut, "Download application form boundaries");
        Eventually(() => Assert.Equal("Prairie - Application Form Boundaries.zip", Downloaded().Name));
        Click(cut, "Download excluded area files");
        Eventually(() => Assert.Equal("North Field.zip", Downloaded(1).Name));

        // The second download is the field zip. Its entries go under Boundaries/ and Excluded/ in
        // that order.
        using var zip = new ZipArchive(new MemoryStream(Downloaded(1).Bytes));
        Assert.Equal(new[] { "Boundaries/north.geojson", "Excluded/pond.geojson" }, zip.Entries.Select(e => e.FullName));
        Assert.Equal("pond.geojson", new StreamReader(zip.GetEntry("Excluded/pond.geojson")!.Open()).ReadToEnd());
    }

    [Fact]
    public void AFieldZipOfAMissingFileFails()
    {
        // The zip is built from every file of the field, so one missing file fails it as a whole.
        File.Delete(Store.BlobPath($"{Folder}/pond.geojson"));
        var cut = RenderView<Pdrp.ProjectAreaBoundariesView>();

        Click(cut, "Download boundary files");

        Eventually(() => Assert.Contains("Failed to download ZIP file. Please, try again later.", Toasts));
        // No partial zip is handed to the browser.
        Assert.Empty(download.Invocations);
    }
}
