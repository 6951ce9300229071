/*
 * Tests the PIN agreement view and the approval chain it starts. PinAgreementTest seeds one PIN
 * and, optionally, its project, writes the PIN's blob files, stubs the download module and renders
 * the popover provider that hosts the confirmation dialog. RenderAgreement renders the view, and
 * Approve walks through the drawer, the auditor choice and the confirmation. A successful approval
 * adds the project area, approves the PIN, creates the project period and initialises the PDRP,
 * shown by the order of the toasts. The subclasses make a later step fail or leave the PIN
 * unsigned, then check that earlier steps are undone or approval is withheld.
 */
using System.Text;
using System.Text.Json.Nodes;
using Backend;
using Bunit;
using BrideNex.Commons.Client.Commands;
using BrideNex.Program.Manager.Client.Pages.PIN;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using Zaldetor.Model.Projects;

namespace ProgramManager.Tests;

/// <summary>
/// PIN pin-1 of project p-1 waiting for the approval of its agreement: signed PIN, contract and signed contract stored, one field.
/// </summary>
public abstract class PinAgreementTest : PortalTest
{
    /// <summary>
    /// Every PIN blob lives under this folder, and the copies made for the PDRP are expected
    /// outside it.
    /// </summary>
    private const string Folder = "projects/p-1/pins/pin-1";

    /// <summary>
    /// withProject false leaves projects empty, so creating the period fails, and an empty
    /// signedPin marks an unsigned PIN. The boundary coordinates are GeoJSON longitude, latitude
    /// pairs, so [-93.6, 41.6] becomes latitude 41.6 in the stored area.
    /// </summary>
    private static Dictionary<string, object> Data(bool withProject, string signedPin) => new()
    {
        ["users"] = new[] { User("pm-1", "Paula Manager") },
        ["projects"] = withProject ? new[] { new { id = "p-1", partitionId = "own-1", title = "Prairie" } } : [],
        ["auditors"] = new[] { new { id = "au-1", name = "Aldo Auditor", email = "aldo@example.com", phone = "1" }, new { id = "au-2", name = "Beatriz", email = "b@example.com", phone = "2" } },
        ["pins"] = new[]
        {
            new
            {
                id = "pin-1", projectId = "p-1", projectOwnerId = "own-1", status = "inProgress",
                projectOwner = new { status = "approved", name = "Hannah", governmentId = $"{Folder}/owner.pdf" },
                projectTimeline = new { baselineMeasurementDate = 1767225600L, firstPeriodMeasurementDate = 1830297600L },
                projectArea = new
                {
                    fields = new[]
                    {
                        new { id = "f-1", computedArea = 4000.0, boundaries = new[] { new { source = $"{Folder}/projectArea/north.geojson", boundaries = new { coordinates = new[] { new[] { new[] { -93.6, 41.6 }, new[] { -93.59, 41.61 } } } } } } },
                    },
                },
                mrvContract = new
                {
                    status = "pending", pin = signedPin, pinUploadedAt = 1795040000L, contract = "projects/p-1/agreement.pdf", signedContractStatus = "pending",
                    signedContract = $"{Folder}/signed-contract.pdf", noticesEmail = "hannah@example.com", noticesAddress = new { line1 = "Road 9", country = "US" },
                },
            },
        },
    };

    /// <summary>
    /// Protected so subclasses can inspect the save calls.
    /// </summary>
    protected readonly BunitJSModuleInterop download;
    /// <summary>
    /// MudBlazor dialogs and select menus render into this provider, so the confirmation text is
    /// looked for in its markup.
    /// </summary>
    private readonly IRenderedComponent<MudPopoverProvider> popovers;

    /// <summary>
    /// A failing command is registered before anything is rendered or sent.
    /// </summary>
    protected PinAgreementTest(bool withProject, string signedPin = $"{Folder}/pin.pdf", string failingCommand = null) : base(Data(withProject, signedPin))
    {
        if (failingCommand != null)
        {
            new BackendCalls(failingCommand).Between(Services);
        }

        download = JSInterop.SetupModule("./_content/BlazorDownloadFile/download.js");
        popovers = Render<MudPopoverProvider>();
        // Creating the deepest folder also creates Folder itself. Each blob's content is its own
        // name, so a download can be matched to its file.
        Directory.CreateDirectory(Store.BlobPath($"{Folder}/projectArea"));
        foreach (var name in new[] { "owner.pdf", "pin.pdf", "signed-contract.pdf", "projectArea/north.geojson" })
        {
            File.WriteAllText(Store.BlobPath($"{Folder}/{name}"), name);
        }
    }

    protected Store Store => Backend.Services.GetRequiredService<Store>();

    /// <summary>
    /// Single fails if the approval created or lost a PIN.
    /// </summary>
    protected JsonObject StoredPin => Store.All("pins").Single();

    protected IEnumerable<string> Toasts => Services.GetRequiredService<ISnackbar>().ShownSnackbars.Select(s => s.Message);

    protected IRenderedComponent<MRVContractView> RenderAgreement(string role = "owner")
    {
        var pin = Services.GetRequiredService<IMediator>().Send(new GetPINRequestCommand { Id = "pin-1", ProjectId = "p-1" }).Result.Data.ProjectInterestNote;
        // The project is built in memory rather than read, so the view renders even when the store
        // holds none. Title feeds the download names and Entity the confirmation text.
        var project = new Project { Id = "p-1", Title = "Prairie", TitleComponents = { Entity = "Prairie Farms" }, ProjectOwner = { Id = "own-1", Name = "Hannah" } };
        return Render<MRVContractView>(p => p.Add(v => v.ProjectInterestNote, pin).Add(v => v.Project, project).Add(v => v.PmRole, role));
    }

    /// <summary>
    /// Opens the drawer, waits for it to load its auditors and project, chooses auditor Beatriz and confirms.
    /// </summary>
    protected void Approve(IRenderedComponent<MRVContractView> cut)
    {
        // Click is the base helper that finds a button by its text.
        Click(cut, "Approve this PIN");
        // The drawer is ready once its title shows and the loading text is gone.
        cut.WaitForAssertion(() =>
        {
            Assert.Contains("Approve PIN", cut.Markup);
            Assert.DoesNotContain("Approving PIN..", cut.Markup);
        }, TimeSpan.FromSeconds(10));
        // The auditor choice is hidden until the drawer's box is ticked.
        Assert.Empty(cut.FindComponents<MudSelect<string>>().Where(s => s.Instance.Placeholder == "Select Auditor"));
        cut.WaitForAssertion(() => cut.Find(".mud-drawer input[type=checkbox]").Change(true));
        IRenderedComponent<MudSelect<string>> select = null;
        cut.WaitForAssertion(() => select = cut.FindComponents<MudSelect<string>>().Single(s => s.Instance.Placeholder == "Select Auditor"), TimeSpan.FromSeconds(10));
        // Sets the auditor on the renderer's dispatcher, as a user's choice would.
        cut.InvokeAsync(() => select.Instance.ValueChanged.InvokeAsync("Beatriz")).Wait();
        Click(cut, "Approve PIN");
        popovers.WaitForAssertion(() => Assert.Contains("Are you sure you want to approve the PIN for Prairie Farms?", popovers.Markup));
        // The click is retried until the Yes button exists.
        popovers.WaitForAssertion(() => popovers.FindAll("button").First(b => b.TextContent.Trim() == "Yes").Click());
    }
}

public class PinApprovalTests : PinAgreementTest
{
    public PinApprovalTests() : base(true)
    {
    }

    [Fact]
    public void TheAgreementShowsItsStateAndDownloadsItsFiles()
    {
        var cut = RenderAgreement();
        // The approve prompt shows, the wait-for-owner notice does not, and the first input holds
        // the notices email.
        Assert.Contains("Please, approve the project.", cut.Markup);
        Assert.DoesNotContain("Please, wait until the Project Owner downloads", cut.Markup);
        Assert.Equal("hannah@example.com", cut.Find("input").GetAttribute("value"));

        // Each download adds one save call.
        Click(cut, "Download Latest Signed Project Interest Note");
        Eventually(() => Assert.Single(download.Invocations["save"]));
        Click(cut, "Download Signed Contract");
        Eventually(() => Assert.Equal(2, download.Invocations["save"].Count));
        // The names use the project title, and the contents are the stored files' names.
        Assert.Equal(new[] { ("Prairie - Latest Signed Project Interest Note.pdf", "pin.pdf"), ("Prairie - Signed Contract.pdf", "signed-contract.pdf") },
            download.Invocations["save"].Select(s => ((string)s.Arguments[0], Encoding.UTF8.GetString((byte[])s.Arguments[1]))));

        // A coManager gets no approve button.
        Assert.Empty(RenderAgreement("coManager").FindAll("button").Where(b => b.TextContent.Trim() == "Approve this PIN"));
    }

    [Fact]
    public void ApprovingThePinStartsThePdrp()
    {
        var cut = RenderAgreement();
        Approve(cut);

        Eventually(() => Assert.Contains("Congratulations, the Project Design and Review Plan Was Initialized!", Toasts));
        // The first three toasts report the earlier steps, in order.
        Assert.Equal(new[] { "Project areas added to the project.", "Congratulations, the Project Interest Note was approved!", "The Project Period Was Created!" }, Toasts.Take(3));
        Assert.Equal(("approved", "approved", "approved"), (StoredPin.Str("status"), StoredPin["mrvContract"].Str("status"), StoredPin["mrvContract"].Str("signedContractStatus")));
        var area = Store.All("projectAreas").Single();
        // The area takes the field id and the owner id.
        Assert.Equal(("f-1", "own-1", 41.6), (area.Str("id"), area.Str("projectOwnerId"), area["bounds"]!["coordinates"]![0]!["latitude"]!.GetValue<double>()));
        var period = Store.All("projectPeriods").Single();
        var pdrp = Store.All("pdrps").Single();
        // The period and the PDRP point at each other, and the period is listed.
        Assert.Equal((period.Str("id"), "listed", pdrp.Str("id")), (pdrp.Str("projectPeriodId"), period.Str("status"), period["pdrps"]![0].Str("pdrpId")));
        // The chosen auditor's id.
        Assert.Equal("au-2", pdrp["suggestedAuditor"].Str("auditorId"));
        var copied = pdrp["projectOwner"].Str("governmentId");
        // The owner's id file is copied under the new period and PDRP, with the same content.
        Assert.Equal($"projects/p-1/periods/{period.Str("id")}/pdrps/{pdrp.Str("id")}/owner.pdf", copied);
        Assert.Equal("owner.pdf", File.ReadAllText(Store.BlobPath(copied)));
        // Boundary sources keep the same relative name under their new location.
        Assert.EndsWith("/projectArea/north.geojson", pdrp["projectArea"]!["fields"]![0]!["boundaries"]![0].Str("source"));
        // The drawer closes after success.
        cut.WaitForAssertion(() => Assert.False(cut.FindComponent<SuggestedAuditorDrawer>().Instance.Open));
    }
}

/// <summary>
/// The project is not stored, so creating the project period fails after the area and the PIN were approved.
/// </summary>
public class FailedPinApprovalTests : PinAgreementTest
{
    public FailedPinApprovalTests() : base(false)
    {
    }

    [Fact]
    public void AFailedStepUndoesTheEarlierOnes()
    {
        var cut = RenderAgreement();
        Approve(cut);

        // Both the PDRP failure and the period failure are reported.
        Eventually(() => Assert.Contains("We were unable to initialize the Project Design and Review Plan. Please, try later.", Toasts));
        Assert.Contains("We were unable to create the Project Period. Please, try later.", Toasts);
        // The undo removes the area and leaves no period or PDRP, and every status returns to
        // pending.
        Assert.Empty(Store.All("projectAreas"));
        Assert.Empty(Store.All("projectPeriods"));
        Assert.Empty(Store.All("pdrps"));
        Assert.Equal(("pending", "pending", "pending"), (StoredPin.Str("status"), StoredPin["mrvContract"].Str("status"), StoredPin["mrvContract"].Str("signedContractStatus")));
    }
}

/// <summary>
/// Creating the PDRP fails, the last step, after the PIN's files were copied for it.
/// </summary>
public class FailedPdrpCreationTests : PinAgreementTest
{
    /// <summary>
    /// The PDRP creation command is the one set to fail.
    /// </summary>
    public FailedPdrpCreationTests() : base(true, failingCommand: nameof(CreatePdrpRequestCommand))
    {
    }

    [Fact]
    public void TheUndoKeepsTheSignedPinsOwnPath()
    {
        var cut = RenderAgreement();
        Approve(cut);

        Eventually(() => Assert.Contains("We were unable to initialize the Project Design and Review Plan. Please, try later.", Toasts));
        // The period created before the failure is removed as well.
        Assert.Empty(Store.All("projectPeriods"));
        // The PIN's signed file path is restored to its own folder, not to the PDRP copy.
        Assert.Equal(("pending", "projects/p-1/pins/pin-1/pin.pdf"), (StoredPin.Str("status"), StoredPin["mrvContract"].Str("pin")));
    }
}

/// <summary>
/// The Project Owner has not signed the PIN yet.
/// </summary>
public class UnsignedPinTests : PinAgreementTest
{
    /// <summary>
    /// An empty signed PIN path.
    /// </summary>
    public UnsignedPinTests() : base(true, "")
    {
    }

    [Fact]
    public void AnUnsignedPinCannotBeDownloadedNorApproved()
    {
        var cut = RenderAgreement();

        Assert.Contains("Please, wait until the Project Owner downloads, reviews, and signs the Project Interest Note.", cut.Markup);
        Assert.Contains("Not signed yet", cut.Markup);
        // The download button is disabled and no approve button is offered.
        Assert.True(cut.FindAll("button").First(b => b.TextContent.Contains("Download Latest Signed")).HasAttribute("disabled"));
        Assert.DoesNotContain(cut.FindAll("button"), b => b.TextContent.Trim() == "Approve this PIN");
    }
}
