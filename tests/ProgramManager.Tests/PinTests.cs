/*
 * Tests the PIN section views and PinLayout against one seeded PIN whose sections are all pending.
 * The constructor writes five blobs, but not the manager's id or the PIN file, then stubs the
 * download module and renders the popover provider. RenderView fetches the PIN and project through
 * MediatR and lets a test alter the PIN in memory before rendering. It then passes both, with the
 * role, to a view through DynamicComponent, while RenderLayout renders the whole layout for a
 * manager. Tests click Approve or Save, then check toasts, stored statuses and updatedAt,
 * validation messages, the reviewer's read-only state and the downloaded names and contents.
 */
using System.Text;
using System.Text.Json.Nodes;
using Backend;
using Bunit;
using BrideNex.Commons.Client.Commands;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using BrideNex.Program.Manager.Client.Pages.PIN;

namespace ProgramManager.Tests;

/// <summary>
/// PIN pin-1 of project p-1: sections pending, the owner's government id stored, the manager's missing.
/// </summary>
public class PinTests : PortalTest
{
    /// <summary>
    /// Every blob path in the seed and every file written lives under this folder.
    /// </summary>
    private const string Folder = "projects/p-1/pins/pin-1";

    private static object Party(string name, string file) => new { name, email = $"{name.ToLower()}@example.com", governmentId = $"{Folder}/{file}" };

    /// <summary>
    /// The owner role comes from the access record. The seed has no projectSdg section, so the
    /// stored PIN lacks it until a save, and the manager's file path is never written.
    /// </summary>
    private static Dictionary<string, object> Data() => new()
    {
        ["users"] = new[] { User("pm-1", "Paula Manager") },
        ["projects"] = new[] { new { id = "p-1", partitionId = "own-1", title = "Prairie", description = "old", titleComponents = new { entity = "Prairie Farms" } } },
        ["pmAccess"] = new[] { new { id = "a-1", pmId = "pm-1", projectId = "p-1", pmRole = "owner" } },
        ["pins"] = new[]
        {
            new
            {
                id = "pin-1", projectId = "p-1", projectOwnerId = "own-1", status = "inProgress",
                projectDescription = new { status = "pending", description = "No-till and cover crops." },
                projectTimeline = new { implementationStatus = "pending", baselineMeasurementDate = 1767225600L, firstPeriodMeasurementDate = 1830297600L },
                projectOwner = new { status = "pending", name = "Hannah", email = "hannah@example.com", governmentId = $"{Folder}/owner.pdf" },
                projectManager = new { status = "pending", name = "Ivy", email = "ivy@example.com", governmentId = $"{Folder}/missing.pdf" },
                propertyOwner = new { status = "pending", parties = new[] { Party("Oscar", "oscar.pdf") } },
                projectParties = new { status = "pending", parties = new[] { Party("Coop", "coop.pdf") } },
                projectLocation = new { status = "pending", line1 = "Road 9", city = "Ames", country = "US" },
                projectPriorConditions = new { status = "pending", description = "Tillage.", proofDocuments = $"{Folder}/proof.zip" },
                projectRegulation = new { status = "pending", description = "None.", summary = $"{Folder}/summary.pdf" },
                projectBaselineDetermination = new { status = "pending", description = "Tillage goes on." },
                mrvContract = new { status = "pending", pin = $"{Folder}/pin.pdf" },
            },
        },
    };

    /// <summary>
    /// Records each save call made by the download views.
    /// </summary>
    private readonly BunitJSModuleInterop download;

    public PinTests() : base(Data())
    {
        download = JSInterop.SetupModule("./_content/BlazorDownloadFile/download.js");
        // Hosts the popovers the views open.
        Render<MudPopoverProvider>();
        foreach (var name in new[] { "owner.pdf", "oscar.pdf", "coop.pdf", "proof.zip", "summary.pdf" })
        {
            // Repeated on each pass of the loop; creating an existing folder does nothing.
            Directory.CreateDirectory(Store.BlobPath(Folder));
            File.WriteAllText(Store.BlobPath($"{Folder}/{name}"), name);
        }
    }

    private Store Store => Backend.Services.GetRequiredService<Store>();

    /// <summary>
    /// Re-read on each access; Single expects the one seeded PIN.
    /// </summary>
    private JsonObject StoredPin => Store.All("pins").Single();

    private IEnumerable<string> Toasts => Services.GetRequiredService<ISnackbar>().ShownSnackbars.Select(s => s.Message);

    /// <summary>
    /// A section as PinLayout shows it: the stored PIN, its project and the manager's role.
    /// </summary>
    private IRenderedComponent<DynamicComponent> RenderView(Type view, string role = "owner", Action<Zaldetor.Model.Projects.PIN.ProjectInterestNote> change = null)
    {
        var mediator = Services.GetRequiredService<IMediator>();
        var pin = mediator.Send(new GetPINRequestCommand { Id = "pin-1", ProjectId = "p-1" }).Result.Data.ProjectInterestNote;
        // Alters only the fetched object handed to the view, so the store keeps the seeded values
        // while the view acts on the change.
        change?.Invoke(pin);
        var parameters = new Dictionary<string, object>
        {
            ["ProjectInterestNote"] = pin,
            ["Project"] = mediator.Send(new GetProjectRequestCommand { ProjectId = "p-1" }).Result.Data.Project,
            ["PmRole"] = role,
        };
        // The view is chosen by its runtime type.
        return Render<DynamicComponent>(p => p.Add(d => d.Type, view).Add(d => d.Parameters, parameters));
    }

    /// <summary>
    /// Approval means the expected toast, the approved status and a positive updatedAt.
    /// </summary>
    private void AssertApproved(string section, string toast = "The section was approved.")
    {
        Assert.Contains(toast, Toasts);
        Assert.Equal("approved", StoredPin[section].Str("status"));
        Assert.True(StoredPin[section]!["updatedAt"]!.GetValue<long>() > 0);
    }

    /// <summary>
    /// PartitionId is the project id, and the cascading manager id matches the access record that
    /// gives the owner role.
    /// </summary>
    private IRenderedComponent<PinLayout> RenderLayout(string pinId = "pin-1", string pageType = "") =>
        Render<PinLayout>(p => p.Add(l => l.PinId, pinId).Add(l => l.PartitionId, "p-1").Add(l => l.PageType, pageType)
            .AddCascadingValue(new Zaldetor.Model.Users.ProgramManager { Id = "pm-1" }));

    /// <summary>
    /// Finds a menu item by the exact text of its label paragraph.
    /// </summary>
    private static AngleSharp.Dom.IElement Item(IRenderedComponent<PinLayout> cut, string section) =>
        cut.FindAll(".mud-list-item").First(i => i.QuerySelector(".d-flex p")!.TextContent.Trim() == section);

    /// <summary>
    /// The icon's class carries the status: a warning class while pending, a success class once
    /// approved.
    /// </summary>
    private static string Icon(IRenderedComponent<PinLayout> cut, string section) => Item(cut, section).QuerySelector("svg")!.GetAttribute("class")!;

    [Fact]
    public void TheLayoutOpensSectionsFromItsTimelineAndAddress()
    {
        var cut = RenderLayout();
        // All 16 menu items render once the layout has loaded.
        cut.WaitForAssertion(() => Assert.Equal(16, cut.FindAll(".mud-list-item").Count), TimeSpan.FromSeconds(10));
        Assert.Contains("mud-warning-text", Icon(cut, "Project Owner"));

        cut.WaitForAssertion(() => Item(cut, "Project Owner").Click());
        Eventually(() => Assert.EndsWith("/pin/p-1/pin-1/projectOwner", Navigation.Uri));
        // Approving from inside the layout switches the item's icon to success and removes the
        // button.
        cut.WaitForAssertion(() => cut.FindAll("button").First(b => b.TextContent.Trim() == "Approve").Click());
        cut.WaitForAssertion(() => Assert.Contains("mud-success-text", Icon(cut, "Project Owner")), TimeSpan.FromSeconds(10));
        cut.WaitForAssertion(() => Assert.DoesNotContain(cut.FindAll("button"), b => b.TextContent.Trim() == "Approve"));

        // Back returns to the project page, by project id and owner id.
        cut.WaitForAssertion(() => cut.Find("button[aria-label=back]").Click());
        Eventually(() => Assert.EndsWith("/p-1/own-1", Navigation.Uri));

        // A page type in the address opens that section directly.
        var deepLink = RenderLayout(pageType: "projectLocation");
        deepLink.WaitForAssertion(() => Assert.Contains("Road 9", deepLink.Find("input").GetAttribute("value")), TimeSpan.FromSeconds(10));

        // An unknown PIN sends the browser to the root address.
        var unknown = RenderLayout("pin-9");
        Eventually(() => Assert.Equal("http://localhost/", Navigation.Uri));
    }

    [Fact]
    public void ReviewedSectionsAreApprovedWithTheirTime()
    {
        // Each section is rendered fresh and approved in turn.
        foreach (var (view, section) in new[]
                 {
                     (typeof(ProjectOwnerView), "projectOwner"), (typeof(PropertyOwnerView), "propertyOwner"), (typeof(ProjectManagerView), "projectManager"),
                     (typeof(ProjectPartiesView), "projectParties"), (typeof(ProjectLocationView), "projectLocation"),
                     (typeof(ProjectPriorConditionsView), "projectPriorConditions"), (typeof(ProjectRegulationView), "projectRegulation"),
                 })
        {
            var cut = RenderView(view);
            Click(cut, "Approve");
            Eventually(() => AssertApproved(section));
        }
    }

    [Fact]
    public void AnInvalidSectionCannotBeApprovedAndAnEmptyManagerCan()
    {
        // Without proof documents, the prior conditions cannot be approved.
        var cut = RenderView(typeof(ProjectPriorConditionsView), change: pin => pin.ProjectPriorConditions.ProofDocuments = "");
        Assert.DoesNotContain(cut.FindAll("button"), b => b.TextContent.Trim() == "Approve");

        // An empty manager shows a placeholder and can still be approved.
        cut = RenderView(typeof(ProjectManagerView), change: pin => pin.ProjectManager = new() { Status = "pending" });
        Assert.Contains("No Project Manager", cut.Markup);
        Click(cut, "Approve");
        Eventually(() => AssertApproved("projectManager"));
    }

    [Fact]
    public void DescriptionIsApprovedAndBecomesTheProjectsDescription()
    {
        var cut = RenderView(typeof(ProjectDescriptionView));
        // An empty description is refused with its message and stays pending.
        cut.Find("textarea").Change("");
        Click(cut, "Save / Approve");
        cut.WaitForAssertion(() => Assert.Contains("The project description is required.", cut.Markup));
        Assert.Equal("pending", StoredPin["projectDescription"].Str("status"));

        cut.Find("textarea").Change("Cover crops on 200 acres.");
        Click(cut, "Save / Approve");

        Eventually(() => AssertApproved("projectDescription"));
        Assert.Equal("Cover crops on 200 acres.", StoredPin["projectDescription"].Str("description"));
        // Approval also copies the text to the project document.
        Assert.Equal("Cover crops on 200 acres.", Store.All("projects").Single().Str("description"));
        // The signed PIN path is cleared as well.
        Assert.Equal(string.Empty, StoredPin["mrvContract"].Str("pin"));
    }

    [Fact]
    public void ADescriptionWhoseProjectIsNotFoundStaysPending()
    {
        // An unknown owner id makes the project lookup fail, so the PIN and the project keep their
        // values.
        var cut = RenderView(typeof(ProjectDescriptionView), change: pin => pin.ProjectOwnerId = "own-9");
        cut.Find("textarea").Change("Cover crops on 200 acres.");
        Click(cut, "Save / Approve");

        Eventually(() => Assert.Contains("We were unable to process your submission. Please, try later.", Toasts));
        Assert.Equal("pending", StoredPin["projectDescription"].Str("status"));
        Assert.Equal("old", Store.All("projects").Single().Str("description"));
    }

    [Fact]
    public void TimelinesAreValidatedThenStored()
    {
        // A zero date counts as missing.
        var cut = RenderView(typeof(ProjectTimelineImplementationView), change: pin => pin.ProjectTimeline.FirstPeriodMeasurementDate = 0);
        Click(cut, "Save / Approve");
        cut.WaitForAssertion(() => Assert.Contains("The first period measurement date is required.", cut.Markup));
        Assert.Equal("pending", StoredPin["projectTimeline"].Str("implementationStatus"));

        cut = RenderView(typeof(ProjectTimelineImplementationView));
        Click(cut, "Save / Approve");
        // The seeded timeline then approves.
        Eventually(() => Assert.Equal("approved", StoredPin["projectTimeline"].Str("implementationStatus")));

        cut = RenderView(typeof(ProjectTimelineMonitoringView));
        Click(cut, "Save");
        // The seed has no frequency, so the monitoring form is refused first; a frequency of 6 and
        // a picked date then pass.
        cut.WaitForAssertion(() => Assert.Contains("The monitoring frequency must be at least one month.", cut.Markup));
        cut.Find("input[inputmode='numeric']").Change("6");
        cut.InvokeAsync(() => cut.FindComponents<MudDatePicker>().Single().Instance.DateChanged.InvokeAsync(new DateTime(2027, 3, 1)));
        Click(cut, "Save");

        Eventually(() => Assert.Contains("Your changes were submitted.", Toasts));
        var timeline = StoredPin["projectTimeline"]!;
        Assert.Equal(("approved", "approved", 6), (timeline.Str("implementationStatus"), timeline.Str("monitoringStatus"), timeline["monitoringFrequency"]!.GetValue<int>()));
        // The picked date is stored as Unix seconds at midnight UTC.
        Assert.Equal(new DateTimeOffset(2027, 3, 1, 0, 0, 0, TimeSpan.Zero).ToUnixTimeSeconds(), timeline["firstMonitoringDate"]!.GetValue<long>());
    }

    [Fact]
    public void SdgsNeedOneGoal()
    {
        // With nothing selected, the save is refused and the section stays absent.
        var cut = RenderView(typeof(ProjectSdgView));
        Click(cut, "Save");
        cut.WaitForAssertion(() => Assert.Contains("Select at least one goal.", cut.Markup));
        Assert.Null(StoredPin["projectSdg"]);

        // Checkboxes are zero-based while goals count from one, so index 12 selects goal 13.
        cut.FindAll("input[type='checkbox']")[12].Change(true);
        Click(cut, "Save");

        Eventually(() => AssertApproved("projectSdg", "Your changes were submitted."));
        Assert.Equal([13], StoredPin["projectSdg"]!["sdg"]!.AsArray().Where(s => s!["isSelected"]!.GetValue<bool>()).Select(s => s!["goal"]!.GetValue<int>()));
    }

    [Fact]
    public void BaselineOpensOnceThePreviousSectionsAreApproved()
    {
        // The seeded statuses are pending, so only the waiting message shows.
        Assert.Contains("This section will be available once all the previous sections are approved.", RenderView(typeof(ProjectBaselineScenarioDeterminationView)).Markup);

        // A chained assignment sets all thirteen prerequisite statuses to approved in the
        // in-memory PIN.
        var cut = RenderView(typeof(ProjectBaselineScenarioDeterminationView), change: pin =>
            pin.ProjectDescription.Status = pin.ProjectTimeline.ImplementationStatus = pin.ProjectTimeline.MonitoringStatus = pin.ProjectOwner.Status =
                pin.PropertyOwner.Status = pin.ProjectManager.Status = pin.ProjectParties.Status = pin.ProjectLocation.Status = pin.ProjectArea.OwnershipStatus =
                    pin.ProjectArea.BoundariesStatus = pin.ProjectPriorConditions.Status = pin.ProjectSdg.Status = pin.ProjectRegulation.Status = "approved");
        Click(cut, "Approve");

        // This section has its own toast.
        Eventually(() => AssertApproved("projectBaselineDetermination", "Congratulations, this section was approved!"));
    }

    [Fact]
    public void AReviewerOnlyReads()
    {
        // Four views rendered with the reviewer role.
        foreach (var cut in new IRenderedComponent<DynamicComponent>[]
                 {
                     RenderView(typeof(ProjectOwnerView), "reviewer"), RenderView(typeof(ProjectDescriptionView), "reviewer"),
                     RenderView(typeof(ProjectTimelineImplementationView), "reviewer"), RenderView(typeof(ProjectSdgView), "reviewer"),
                 })
        {
            // No action button is rendered, and every non-checkbox input or textarea is readonly.
            Assert.DoesNotContain(cut.FindAll("button"), b => b.TextContent.Trim() is "Approve" or "Save" or "Save / Approve");
            Assert.All(cut.FindAll("input:not([type='checkbox']), textarea"), i => Assert.True(i.HasAttribute("readonly")));
        }
    }

    [Fact]
    public void DocumentsDownloadUnderTheirNamesAndAMissingOneFails()
    {
        // The expected download name, prefixed by the entity, and the expected content for each
        // view.
        var cuts = new (IRenderedComponent<DynamicComponent> View, string Name, string Content)[]
        {
            (RenderView(typeof(ProjectOwnerView)), "Prairie Farms - Project Owner Government Id.pdf", "owner.pdf"),
            (RenderView(typeof(PropertyOwnerView)), "Prairie Farms - Property Owner Government Id.pdf", "oscar.pdf"),
            (RenderView(typeof(ProjectPartiesView)), "Prairie Farms - Project Party Government Id.pdf", "coop.pdf"),
            (RenderView(typeof(ProjectPriorConditionsView)), "Prairie Farms - Proof Document.zip", "proof.zip"),
            (RenderView(typeof(ProjectRegulationView)), "Prairie Farms - Regulation Summary Government Id.pdf", "summary.pdf"),
        };
        for (var i = 0; i < cuts.Length; i++)
        {
            cuts[i].View.FindAll("button").First(b => b.TextContent.Trim().StartsWith("Download")).Click();
            // A copy of i for the lambda that Eventually retries.
            var index = i;
            // Each click adds exactly one save call.
            Eventually(() => Assert.Equal(index + 1, download.Invocations["save"].Count));
            var save = download.Invocations["save"][i];
            Assert.Equal((cuts[i].Name, cuts[i].Content), ((string)save.Arguments[0], Encoding.UTF8.GetString((byte[])save.Arguments[1])));
        }

        var manager = RenderView(typeof(ProjectManagerView));
        // The manager's file was never written, so its download fails with a toast.
        manager.FindAll("button").First(b => b.TextContent.Trim().StartsWith("Download")).Click();
        Eventually(() => Assert.Contains("Failed to download file. Please, try again later.", Toasts));
    }
}
