/*
 * Drives the plan's section views and its layout through bUnit against the backend's store.
 * PdrpTest seeds that store with one plan, its project and one access record for the manager.
 * RenderSection fetches the plan and project through MediatR and renders a view by type via
 * DynamicComponent, so the view gets the parameters its layout would pass. Tests then change
 * inputs, click buttons and assert on the shown toasts and on the stored documents, which are read
 * back through Stored under a lock on the store. Subclasses vary the plan status or the role
 * through the base constructor, and PdrpSharedSectionTests also writes blob files and stubs the
 * download module.
 */
using System.Text.Json.Nodes;
using Backend;
using Bunit;
using BrideNex.Commons.Client.Commands;
using BrideNex.Commons.Client.Services;
using BrideNex.Commons.Client.Shared.Misc;
using BrideNex.Program.Manager.Client.Pages.PDRP;
using BrideNex.Program.Manager.Client.Shared;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;

namespace ProgramManager.Tests;

/// <summary>
/// A plan of project p-2 with sections in several states, and the manager's role on the project.
/// </summary>
public abstract class PdrpTest : PortalTest
{
    /// <summary>
    /// Matches every MudBlazor button, so an empty FindAll proves a view offers no action at all.
    /// Where a view also has download buttons, the tests filter the matches by their text.
    /// </summary>
    protected const string Button = "button.mud-button-root";
    /// <summary>
    /// Upper bound for WaitForAssertion where a component loads data asynchronously before the
    /// asserted markup appears.
    /// </summary>
    protected static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    /// <summary>
    /// The seed is keyed by collection name, and each section is set up for the test that needs it.
    /// The relation text is filled, so it can be approved. The investment description is empty, so
    /// it cannot. The risk assessment is inProgress, for the edit path. The parties' and
    /// signed-contract files are never written, so their downloads fail.
    /// </summary>
    private static Dictionary<string, object> Data(string planStatus, string role) => new()
    {
        ["users"] = new[] { User("pm-1", "Paula Manager") },
        ["projects"] = new[] { new { id = "p-2", partitionId = "own-2", title = "Pampas", description = "Cover crops.", titleComponents = new { entity = "Pampas", location = "Pergamino" } } },
        ["pmAccess"] = new[] { new { id = "a-1", pmId = "pm-1", projectId = "p-2", pmRole = role } },
        ["pdrpChangeRecords"] = Array.Empty<object>(),
        ["pdrps"] = new[]
        {
            new
            {
                // minorVersion 3 is the baseline the tests compare against: approving a pending
                // section leaves it at 3, while saving an edited one raises it to 4.
                // projectPeriodId also serves as the partition id in RenderSection's query.
                id = "pdrp-1", projectPeriodId = "period-1", projectId = "p-2", projectOwnerId = "own-2", status = planStatus, minorVersion = 3,
                relationWithRegenerativeAg = new { status = "pending", updatedAt = 0, description = "Cover crops since 2019." },
                investmentAnalysis = new { status = "pending", updatedAt = 0, description = "" },
                riskAssessment = new { status = "inProgress", updatedAt = 0, description = "Drought." },
                projectDescription = new { status = "pending", updatedAt = 0, description = "Cover crops." },
                projectOwner = new { status = "pending", name = "Diego", email = "diego@example.com", governmentId = "ids/owner.pdf" },
                projectParties = new { status = "pending", parties = new[] { new { name = "Coop", governmentId = "ids/missing.pdf" } } },
                managingDataQuality = new { status = "pending", updatedAt = 0, description = "Monthly checks." },
                mrvContract = new { status = "pending", pin = "mrv/pin.pdf", signedContract = "mrv/signed.pdf" },
            },
        },
    };

    /// <summary>
    /// The defaults give an editable plan whose manager is its owner. PdrpReviewerTests and
    /// PdrpApprovedPlanTests pass the role or the status that should hide the buttons.
    /// </summary>
    protected PdrpTest(string planStatus = "inProgress", string role = "owner") : base(Data(planStatus, role))
    {
        // Kept so the same role reaches the rendered views as PmRole, matching the seeded access
        // record.
        Role = role;
    }

    private string Role { get; }

    /// <summary>
    /// Re-read on every access, so two uses in one assertion are two separate reads. DeepClone
    /// detaches the node, so it is not read from the live store after the lock is released.
    /// </summary>
    protected JsonObject StoredPlan => Stored(s => s.Find("pdrps", p => p.Str("id") == "pdrp-1").DeepClone().AsObject());

    /// <summary>
    /// ToList materialises the records inside the lock rather than enumerating them afterwards.
    /// </summary>
    protected List<JsonObject> ChangeRecords => Stored(s => s.All("pdrpChangeRecords").ToList());

    /// <summary>
    /// Reads the backend's documents as its commands do, one at a time.
    /// </summary>
    protected T Stored<T>(Func<Store, T> read)
    {
        var store = Backend.Services.GetRequiredService<Store>();
        // The reader runs inside this lock and must finish there. Anything lazy it returns would
        // be enumerated after the lock is released, which is why StoredPlan clones its node and
        // ChangeRecords builds a list.
        lock (store)
        {
            return read(store);
        }
    }

    /// <summary>
    /// Messages of the client's snackbars. They are re-enumerated on each use, so Eventually sees
    /// toasts that arrive later.
    /// </summary>
    protected IEnumerable<string> Toasts => Services.GetRequiredService<ISnackbar>().ShownSnackbars.Select(s => s.Message);

    /// <summary>
    /// Stores a file where the backend keeps its files.
    /// </summary>
    protected void StoreBlob(string path, string content)
    {
        // BlobPath maps the store-relative path to a file on disk. The parent folders are created
        // first, because a nested path such as ids/owner.pdf may not exist yet, and an existing
        // file is overwritten.
        var full = Backend.Services.GetRequiredService<Store>().BlobPath(path);
        Directory.CreateDirectory(Path.GetDirectoryName(full)!);
        File.WriteAllText(full, content);
    }

    /// <summary>
    /// A section view with what the layout hands it: the stored plan, its project and the manager's role.
    /// </summary>
    protected IRenderedComponent<DynamicComponent> RenderSection<TView>()
    {
        var mediator = Services.GetRequiredService<IMediator>();
        // .Result blocks until the query completes, so the view renders with its data already
        // loaded. The period id is the plan's partition key.
        var plan = mediator.Send(new GetPdrpRequestCommand { Id = "pdrp-1", PartitionId = "period-1" }).Result.Data.Pdrp;
        var project = mediator.Send(new GetProjectRequestCommand { ProjectId = "p-2" }).Result.Data.Project;
        // DynamicComponent sets the parameters by name, so each key must match a parameter of
        // TView.
        return Render<DynamicComponent>(p => p.Add(d => d.Type, typeof(TView)).Add(d => d.Parameters, new Dictionary<string, object>
        {
            ["ProjectDesignReviewPlan"] = plan, ["Project"] = project, ["PmRole"] = Role,
        }));
    }
}

/// <summary>
/// Sections of an editable plan, seen by its owner.
/// </summary>
public class PdrpSectionTests : PdrpTest
{
    [Fact]
    public void ApprovingAPendingSectionStoresItApprovedWithItsTime()
    {
        var cut = RenderSection<ProjectRelationWithRegenerativeAgView>();
        Assert.Contains("Cover crops since 2019.", cut.Find("textarea").TextContent);

        // The approve button is the only button this view renders.
        cut.Find(Button).Click();

        // The toast arrives after the backend command has run, so the check is retried.
        Eventually(() => Assert.Contains("The section was approved.", Toasts));
        var section = StoredPlan["relationWithRegenerativeAg"]!;
        Assert.Equal("approved", section.Str("status"));
        // updatedAt is 0 in the seed, so a positive value shows that approval stamped a time.
        Assert.True(section["updatedAt"]!.GetValue<long>() > 0);
        // Approval alone does not bump the version, unlike saving, which raises it from 3 to 4.
        Assert.Equal(3, StoredPlan["minorVersion"]!.GetValue<int>());
    }

    [Fact]
    public void AnInvalidPendingSectionCannotBeApproved()
    {
        var cut = RenderSection<ProjectInvestmentAnalysisView>();

        // The seeded description is empty, so no approve button is rendered.
        Assert.Empty(cut.FindAll(Button));
    }

    [Fact]
    public void SavingStoresTheSectionApprovedWithANewVersionAndItsChangeRecord()
    {
        var cut = RenderSection<ProjectRiskAssessmentView>();

        // Change sets the value and raises the change event, which updates the bound model before
        // the click.
        cut.Find("textarea").Change("Drought and floods.");
        cut.Find(Button).Click();

        Eventually(() => Assert.Contains("Your changes were submitted.", Toasts));
        Assert.Equal("Drought and floods.", StoredPlan["riskAssessment"].Str("description"));
        Assert.Equal("approved", StoredPlan["riskAssessment"].Str("status"));
        Assert.Equal(4, StoredPlan["minorVersion"]!.GetValue<int>());
        // The change record appears after the toast, so it is checked in its own retry. Single
        // also proves that only one record was written.
        Eventually(() =>
        {
            var record = ChangeRecords.Single();
            Assert.Equal("Project Risk Assessment", record.Str("section"));
            // oldValue holds the seeded text, not the new one.
            Assert.Equal("Drought.", record["properties"]![0].Str("oldValue"));
        });
    }

    [Fact]
    public void AnInvalidFormIsRefusedWithItsMessage()
    {
        var cut = RenderSection<ProjectRiskAssessmentView>();

        // Clearing a required field means the click must stop at validation.
        cut.Find("textarea").Change("");
        cut.Find(Button).Click();

        cut.WaitForAssertion(() => Assert.Contains("This field is required.", cut.Markup), Wait);
        // The store still holds the seeded status and no toast is shown, so nothing was submitted.
        Assert.Equal("inProgress", StoredPlan["riskAssessment"].Str("status"));
        Assert.Empty(Toasts);
    }
}

/// <summary>
/// The same plan, seen with the reviewer role.
/// </summary>
public class PdrpReviewerTests() : PdrpTest(role: "reviewer")
{
    [Fact]
    public void AReviewerCanNeitherSaveNorApprove()
    {
        // Neither the editable section nor the approvable one renders any button.
        Assert.Empty(RenderSection<ProjectRiskAssessmentView>().FindAll(Button));
        Assert.Empty(RenderSection<ProjectRelationWithRegenerativeAgView>().FindAll(Button));
    }
}

/// <summary>
/// The same sections while the plan itself is approved.
/// </summary>
public class PdrpApprovedPlanTests() : PdrpTest("approved")
{
    [Fact]
    public void NothingCanBeSavedOnAnApprovedPlan()
    {
        var cut = RenderSection<ProjectRiskAssessmentView>();

        Assert.Empty(cut.FindAll(Button));
        // The text stays visible but cannot be edited.
        Assert.True(cut.Find("textarea").HasAttribute("readonly"));
    }
}

/// <summary>
/// Sections whose views download files or also write the project document.
/// </summary>
public class PdrpSharedSectionTests : PdrpTest
{
    /// <summary>
    /// Stub of the download script module; its save invocations record what the views tried to
    /// download.
    /// </summary>
    private readonly BunitJSModuleInterop download;

    public PdrpSharedSectionTests()
    {
        // bUnit's interop answers calls to the script at this path. The matcher always returns
        // true, so any arguments are accepted, and SetVoidResult completes each call so the view's
        // await returns.
        download = JSInterop.SetupModule("./_content/BlazorDownloadFile/download.js");
        download.SetupVoid("save", _ => true).SetVoidResult();
        // Only these two blobs exist. The parties' id and the signed contract stay missing, to
        // exercise the failure toast.
        StoreBlob("ids/owner.pdf", "owner id");
        StoreBlob("mrv/pin.pdf", "pin");
    }

    /// <summary>
    /// The first argument of each save call is the file name offered to the browser.
    /// </summary>
    private IEnumerable<string> Downloads => download.Invocations["save"].Select(i => (string)i.Arguments[0]);

    [Fact]
    public void SavingTheDescriptionApprovesItAndUpdatesTheProject()
    {
        var cut = RenderSection<ProjectDescriptionView>();

        cut.Find("textarea").Change("Cover crops on 1,200 ha.");
        cut.Find(Button).Click();

        Eventually(() => Assert.Contains("The section was approved.", Toasts));
        Assert.Equal("approved", StoredPlan["projectDescription"].Str("status"));
        Assert.Equal(4, StoredPlan["minorVersion"]!.GetValue<int>());
        // Saving the description also writes it to the project document p-2.
        Assert.Equal("Cover crops on 1,200 ha.", Stored(s => s.Find("projects", p => p.Str("id") == "p-2").Str("description")));
    }

    [Fact]
    public void AFailedProjectUpdatePutsThePlanAndTheProjectBack()
    {
        // The assertions below rely on this registration making the project update fail after the
        // plan was changed. Both documents must then hold their seeded values again.
        new BackendCalls("EditProjectRequestCommand").Between(Services);
        var cut = RenderSection<ProjectDescriptionView>();

        cut.Find("textarea").Change("Cover crops on 1,200 ha.");
        cut.Find(Button).Click();

        Eventually(() => Assert.Contains("The server was unable to process this request. Please, try later.", Toasts));
        // Status pending and version 3, as seeded.
        Assert.Equal(("pending", 3), (StoredPlan["projectDescription"].Str("status"), StoredPlan["minorVersion"]!.GetValue<int>()));
        Assert.Equal("Cover crops.", Stored(s => s.Find("projects", p => p.Str("id") == "p-2").Str("description")));
    }

    [Fact]
    public void DownloadsSaveTheStoredFileOrShowTheFailure()
    {
        // The owner's file exists and the parties' file does not. The second view is rendered
        // after the first click, and both results are checked together below.
        RenderSection<ProjectOwnerView>().FindAll(Button).Single(b => b.TextContent.Contains("Download")).Click();
        var cut = RenderSection<ProjectPartiesView>();
        cut.FindAll(Button).Single(b => b.TextContent.Contains("Download")).Click();

        Eventually(() =>
        {
            // Only the owner's download reached the script, named from the project title. The
            // parties' failure shows as a toast instead of a save.
            Assert.Equal(["Pampas - Project Owner Id.pdf"], Downloads);
            Assert.Contains("Failed to download file. Please, try again later.", Toasts);
        });
    }

    [Fact]
    public void DataQualityRecordsAreUploadedWithTheApprovalAndDownloadable()
    {
        var cut = RenderSection<ProjectManagingDataQualityView>();

        // UploadFiles feeds the InputFile one text file. The Approve click is retried until the
        // view has processed the upload and shows the button.
        cut.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText("field,check", "records.csv"));
        cut.WaitForAssertion(() => cut.FindAll(Button).Single(b => b.TextContent.Contains("Approve")).Click());

        Eventually(() => Assert.Contains("The section was approved.", Toasts));
        var path = StoredPlan["managingDataQuality"].Str("recordsPath");
        // The stored path joins the project, period, plan, section and file name.
        Assert.Equal("projects/p-2/periods/period-1/pdrps/pdrp-1/managingDataQuality/records.csv", path);
        // The blob holds the uploaded text.
        Assert.Equal("field,check", File.ReadAllText(Backend.Services.GetRequiredService<Store>().BlobPath(path)));
        // The change record is written separately, hence the retry.
        Eventually(() => Assert.False(ChangeRecords.Single()["changedByProgramManager"]!.GetValue<bool>()));

        // A fresh render reads the stored recordsPath and offers a button named after the file;
        // its download uses the bare file name.
        cut = RenderSection<ProjectManagingDataQualityView>();
        cut.FindAll(Button).Single(b => b.TextContent.Contains("records.csv")).Click();
        Eventually(() => Assert.Equal(["records.csv"], Downloads));
    }

    [Fact]
    public void DataQualityIsNotApprovedWithoutRecords()
    {
        // With no upload, the click is refused at once with a toast, so no retry is needed.
        RenderSection<ProjectManagingDataQualityView>().FindAll(Button).Single(b => b.TextContent.Contains("Approve")).Click();

        Assert.Contains("Please, upload Government ID file for selected questions.", Toasts);
        // The status remains as seeded.
        Assert.Equal("pending", StoredPlan["managingDataQuality"].Str("status"));
    }

    [Fact]
    public void TheParticipationAgreementIsReviewedDownloadedAndSubmitted()
    {
        var cut = RenderSection<MRVContractView>();

        // Ticks the review box; the next line confirms the bound value.
        cut.Find("input[type=checkbox]").Change(true);
        Assert.True(cut.FindComponent<MudCheckBox<bool>>().Instance.Value);
        // The buttons are clicked in this order, and each click is retried until its button is
        // present after the previous step.
        foreach (var text in new[] { "Download Project Interest Note", "Download Signed Agreement", "Submit" })
        {
            cut.WaitForAssertion(() => cut.FindAll(Button).Single(b => b.TextContent.Contains(text)).Click());
        }

        Eventually(() =>
        {
            Assert.Contains("Your changes were submitted.", Toasts);
            // Only the PIN blob exists. Its name comes from the project's entity and location
            // components, while the signed-contract download fails.
            Assert.Equal(["PIN for Pampas, Pergamino.pdf"], Downloads);
            Assert.Contains("Failed to download file. Please, try again later.", Toasts);
        });
        // Submitting keeps the stored signed-contract path and stamps updatedAt.
        Assert.Equal("mrv/signed.pdf", StoredPlan["mrvContract"].Str("signedContract"));
        Assert.True(StoredPlan["mrvContract"]!["updatedAt"]!.GetValue<long>() > 0);
    }

    [Fact]
    public void BaselineScenarioWaitsForThePreviousSections()
    {
        // Not all the earlier sections are approved in the seed, so the baseline view shows only
        // its waiting message.
        Assert.Contains("This section will be available once all the previous sections are approved.", RenderSection<ProjectBaselineScenarioDeterminationView>().Markup);
    }
}

/// <summary>
/// The plan rendered inside its layout, with navigation and the side menu.
/// </summary>
public class PdrpLayoutTests : PdrpTest
{
    /// <summary>
    /// The layout at an address, in the main layout, which hands it the signed-in profile once that has arrived.
    /// </summary>
    private IRenderedComponent<MainLayout> RenderLayout(string pageType, string ghgId = null, string form = null, string action = null)
    {
        // The address is set before rendering the layout.
        Navigation.NavigateTo($"/pdrp/period-1/pdrp-1/{pageType}");
        // Body is a render fragment; the numbers 0 to 6 are the render tree's sequence keys.
        var cut = Render<MainLayout>(p => p.Add(l => l.Body, b =>
        {
            b.OpenComponent<ProjectDesignReviewPlanLayout>(0);
            b.AddAttribute(1, "PartitionId", "period-1");
            b.AddAttribute(2, "PdrpId", "pdrp-1");
            b.AddAttribute(3, "PageType", pageType);
            // Null when the address has no GHG part.
            b.AddAttribute(4, "GhgId", ghgId);
            b.AddAttribute(5, "Form", form);
            b.AddAttribute(6, "Action", action);
            b.CloseComponent();
        }));
        // Menu items appear only once the layout has loaded, which marks the render as ready.
        cut.WaitForAssertion(() => Assert.NotEmpty(cut.FindAll("#side-nav .mud-list-item")), Wait);
        return cut;
    }

    /// <summary>
    /// Matches an item by its trailing text. Single throws when none or several match, which makes
    /// the callers' WaitForAssertion retry until exactly one does.
    /// </summary>
    private static void Open(IRenderedComponent<MainLayout> cut, string item) =>
        cut.FindAll(".mud-list-item").Single(i => i.TextContent.Trim().EndsWith(item)).Click();

    [Fact]
    public void TheMenuShowsTheSectionsWithTheirStatusesAndOpensThem()
    {
        var cut = RenderLayout("projectRiskAssessment");
        cut.WaitForAssertion(() => Assert.Contains("Drought.", cut.Find("textarea").TextContent), Wait);

        // The second Timeline holds the plan's sections with their statuses.
        var items = cut.FindComponents<Timeline>()[1].Instance.TimelineModel;
        Assert.True(items.Single(i => i.PageTypeName == "projectRelationWithRegenerativeAg").IsShowApproveIcon);
        Assert.Equal("inProgress", items.Single(i => i.PageTypeName == "projectRiskAssessment").Status);
        // The second expansion panel shows the pending-approval icon.
        Assert.Contains("svg-pending-approve", cut.FindAll(".mud-expand-panel")[1].InnerHtml);
        cut.WaitForAssertion(() => Open(cut, "Leakage"));

        // Opening an item navigates to its page type's address.
        Eventually(() => Assert.EndsWith("/pdrp/period-1/pdrp-1/leakageView", Navigation.Uri));
        cut.WaitForAssertion(() => Assert.Contains("Which emissions could the project move", cut.Markup), Wait);

        // The first panel starts collapsed, and clicking its header expands it.
        Assert.False(cut.FindComponents<MudExpansionPanel>()[0].Instance.Expanded);
        cut.WaitForAssertion(() => cut.FindAll(".mud-expand-panel-header")[0].Click());
        Assert.True(cut.FindComponents<MudExpansionPanel>()[0].Instance.Expanded);

        cut.WaitForAssertion(() => cut.Find("button[aria-label=back]").Click());
        // Back leads to the project page, addressed by the project id and the partition id.
        Eventually(() => Assert.EndsWith("/p-2/own-2", Navigation.Uri));
    }

    [Fact]
    public void AfterAnAddressWithAGhgIdEveryOtherItemOpens()
    {
        // An address that carries a GHG id, a form and an action.
        var cut = RenderLayout("baselineCropQuantification", "ghg-1", "edit", "view");
        // The id reaches the rendered section through its parameters.
        cut.WaitForAssertion(() => Assert.Equal("ghg-1", cut.FindComponent<DynamicComponent>().Instance.Parameters["GhgId"]), Wait);

        // Opening a plain section from there must still work.
        cut.WaitForAssertion(() => Open(cut, "Project Risk Assessment"), Wait);

        cut.WaitForAssertion(() => Assert.Contains("Drought.", cut.Find("textarea").TextContent), Wait);
    }

    [Fact]
    public void ALayoutThatIsGoneNoLongerReloadsOnARefresh()
    {
        // Records the backend commands without making any of them fail.
        var calls = new BackendCalls().Between(Services);
        var cut = RenderLayout("projectRiskAssessment");
        cut.WaitForAssertion(() => Assert.Contains("Drought.", cut.Find("textarea").TextContent), Wait);

        // Disposes everything rendered, then clears the commands of the load, so only those caused
        // by the refresh would remain.
        DisposeComponentsAsync().GetAwaiter().GetResult();
        calls.Commands.Clear();
        // Raises a refresh on the renderer's dispatcher; the disposed layout must send no command
        // in response.
        cut.InvokeAsync(() => Services.GetRequiredService<IRefreshRequestService>().CallRequestRefresh()).GetAwaiter().GetResult();

        Assert.Empty(calls.Commands);
    }

    [Fact]
    public void OpeningTheAddressBeforeTheProfileHasArrivedGivesNoError()
    {
        var cut = RenderLayout("projectRiskAssessment");

        cut.WaitForAssertion(() => Assert.Contains("Drought.", cut.Find("textarea").TextContent), Wait);
        // Loading before the profile is available shows no error toast.
        Assert.Empty(Toasts);
    }
}
