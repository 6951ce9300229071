using Bunit;
using BrideNex.Commons.Client.Commands;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using BrideNex.Program.Manager.Client.Pages.PDRP;
using Microsoft.AspNetCore.Components.Forms;
using MudBlazor;
using Zaldetor.Model.Projects;
using Zaldetor.Model.Projects.PDRP;

namespace ProgramManager.Tests;

public class SummaryAndClaimTests : PortalTest
{
    /// <summary>
    /// Every communication belongs to claim-2, the claim of period-2. A draftEdited of 0 leaves the
    /// draft empty; any other value gives a stored draft, which the drawer shows as UPDATE DRAFT.
    /// </summary>
    private static object Communication(string id, string type, string status, long draftEdited = 0) => new
    {
        id, readableId = id.ToUpper(), creditClaimId = "claim-2", type, subject = $"Subject of {id}", auditorName = "Aldo Auditor", status,
        createdAt = "2026-09-01T10:00:00Z",
        messages = new[] { new { isAuditor = true, message = $"Question of {id}", sentAt = "2026-09-01T10:00:00Z", attachments = Array.Empty<string>() } },
        pmDraft = new { message = draftEdited == 0 ? "" : "Drafted answer", attachments = Array.Empty<string>(), lastEdited = draftEdited },
    };

    /// <summary>
    /// A plan whose sections all have the given status but Leakage, which is approved.
    /// </summary>
    private static Dictionary<string, object> Plan(string id, string period, string status)
    {
        var plan = new Dictionary<string, object>
        {
            ["id"] = id, ["projectPeriodId"] = period, ["projectId"] = "p-2", ["projectOwnerId"] = "own-2", ["status"] = "inProgress",
            ["projectTimeline"] = new { implementationStatus = status, monitoringStatus = status },
            ["projectArea"] = new { ownershipStatus = status, boundariesStatus = status },
            ["projectOwner"] = new { status, name = "Diego Ruiz", email = "diego@example.com", phone = "+54 11 5555 0000" },
            ["leakage"] = new { status = "approved", description = "No leakage expected" },
        };
        // Every other section takes the given status, so "pending" blocks a claim and "approved"
        // allows one.
        foreach (var section in new[] { "projectDescription", "propertyOwner", "projectManager", "projectParties", "projectLocation", "projectPriorConditions",
            "projectSdg", "projectRegulation", "projectBaselineDetermination", "mrvContract", "relationWithRegenerativeAg", "investmentAnalysis",
            "managingDataQuality", "regionRegenerativeAgProfile", "projectActivityMonitoring", "ghgSsrForMonitoring", "baselineGhgSsr", "riskAssessment",
            "barrierAssessment" })
        {
            plan[section] = new { status };
        }

        return plan;
    }

    public SummaryAndClaimTests() : base(new()
    {
        ["users"] = new[] { User("pm-1", "Paula Manager") },
        ["projects"] = new[] { new { id = "p-2", partitionId = "own-2", title = "Pampas Cover Crop Programme", status = "inProgress" } },
        ["pdrps"] = new[] { Plan("pdrp-2b", "period-2", "pending"), Plan("pdrp-3", "period-3", "approved") },
        ["creditClaims"] = new[] { new { id = "claim-2", readableId = "CLM-0001", projectPeriodId = "period-2" } },
        ["counters"] = new[] { new { id = "creditClaims", value = 1 } },
        ["auditorCommunications"] = new[]
        {
            Communication("comm-1", "communication", "open"), Communication("query-1", "query", "open", 1789000000000),
            Communication("comm-2", "communication", "closed"),
        },
    })
    {
        // MudBlazor shows toasts and popovers only through these providers. The tests read toasts
        // from Snackbar and click Yes in Popovers, not in the view itself.
        Popovers = Render<MudPopoverProvider>();
        Snackbar = Render<MudSnackbarProvider>();
    }

    private IRenderedComponent<MudSnackbarProvider> Snackbar { get; }

    private IRenderedComponent<MudPopoverProvider> Popovers { get; }

    private IMediator Mediatr => Services.GetRequiredService<IMediator>();

    /// <summary>
    /// Loads the stored plan. When the result has no Id, a bare plan with the given id is passed
    /// instead, so an unknown id like pdrp-none still renders and fails only on Generate.
    /// </summary>
    private IRenderedComponent<SummaryAndClaimView> RenderSummary(string planId = "pdrp-2b", string form = "", string action = "", string period = "period-2") =>
        Render<SummaryAndClaimView>(p => p
            .Add(v => v.ProjectDesignReviewPlan, Mediatr.Send(new GetPdrpRequestCommand { Id = planId, PartitionId = period }).Result.Data.Pdrp is { Id.Length: > 0 } plan
                ? plan : new ProjectDesignReviewPlan { Id = planId, ProjectPeriodId = period, ProjectId = "p-2", ProjectOwnerId = "own-2" })
            .Add(v => v.Project, new Project { Id = "p-2", Title = "Pampas Cover Crop Programme" })
            .Add(v => v.PmRole, "owner")
            .Add(v => v.Form, form)
            .Add(v => v.Action, action));

    /// <summary>
    /// Types into the drawer's message, found inside the wait: the drawer renders again after each click.
    /// </summary>
    private static void Type(IRenderedComponent<SummaryAndClaimView> cut, string text) =>
        cut.WaitForAssertion(() => cut.Find(".mud-drawer textarea").Change(text));

    private void WaitForToast(string text) =>
        Snackbar.WaitForAssertion(() => Assert.Contains(text, Snackbar.Markup), TimeSpan.FromSeconds(10));

    [Fact]
    public void GenerateDownloadsThePlansPdf()
    {
        // Intercepts the download script, so the saved file name and bytes can be read from the
        // call.
        var module = JSInterop.SetupModule("./_content/BlazorDownloadFile/download.js");
        var cut = RenderSummary();

        Click(cut, "Generate");

        Eventually(() => module.VerifyInvoke("save"));
        // Eventually only waits; this second VerifyInvoke returns the call to inspect.
        var save = module.VerifyInvoke("save");
        Assert.Equal("Project Design and Review Plan Pampas Cover Crop Programme.pdf", save.Arguments[0]);
        // A PDF file starts with the ASCII bytes %PDF.
        Assert.StartsWith("%PDF", System.Text.Encoding.ASCII.GetString((byte[])save.Arguments[1], 0, 4));
    }

    [Fact]
    public void GenerateOfAnUnknownPlanShowsTheFailure()
    {
        var cut = RenderSummary("pdrp-none");

        Click(cut, "Generate");

        WaitForToast("Failed to generate PDRP plan. Please, try again later.");
    }

    [Fact]
    public void PlanWithASectionNotApprovedCannotBeClaimed()
    {
        var cut = RenderSummary();

        // pdrp-2b has its sections pending.
        cut.WaitForAssertion(() => Assert.Contains("There is a section that isn't yet approved.", cut.Markup), TimeSpan.FromSeconds(10));
        Assert.DoesNotContain("Claim Credits", cut.Markup);
    }

    [Fact]
    public void ClaimCreditsStoresTheClaimOfThePeriodWithTheNextReadableId()
    {
        // pdrp-3 has every section but Leakage approved, and Leakage is approved too, so it can be
        // claimed.
        var cut = RenderSummary("pdrp-3", period: "period-3");
        Assert.DoesNotContain("isn't yet approved", cut.Markup);

        Click(cut, "Claim Credits");

        WaitForToast("The PDRP was preapproved.");
        var claim = Mediatr.Send(new GetCreditClaimByProjectPeriodRequstCommand { ProjectPeriodId = "period-3" }).Result.Data;
        Assert.True(claim.IsSuccess);
        Assert.Equal("CLM-0002", claim.CreditClaim.ReadableId);
        Assert.Equal("pdrp-3", claim.CreditClaim.PdrpId);
        Assert.Equal(("Pampas Cover Crop Programme", "Diego Ruiz"), (claim.CreditClaim.Project.Title, claim.CreditClaim.Project.ProjectOwner.Name));
    }

    [Fact]
    public void AddressOpensTheQueryWithItsDataAndMessages()
    {
        var cut = RenderSummary(form: "query", action: "query-1");

        var drawer = string.Empty;
        cut.WaitForAssertion(() =>
        {
            // Only the open drawer whose text names QUERY-1 is taken, so any other open drawer is
            // skipped.
            drawer = cut.FindAll(".mud-drawer--open").Select(d => d.TextContent).FirstOrDefault(t => t.Contains("Query QUERY-1"));
            Assert.NotNull(drawer);
        }, TimeSpan.FromSeconds(20));
        Assert.Contains("Query QUERY-1", drawer);
        Assert.Contains("Subject of query-1", drawer);
        Assert.Contains("Question of query-1", drawer);
        Assert.Contains("UPDATE DRAFT", drawer);
        // One row per communication of claim-2: comm-1, query-1 and comm-2.
        Assert.Equal(3, cut.FindAll("tbody tr").Count);
    }

    [Fact]
    public void DrawersRenderBeforeTheirCommunicationIsSupplied()
    {
        var query = Render<BrideNex.Program.Manager.Client.Pages.Communications.QueryView>(p => p.Add(v => v.Open, true).Add(v => v.AuditorCommunication, null));
        var communication = Render<BrideNex.Program.Manager.Client.Pages.Communications.CommunicationView>(p => p.Add(v => v.Open, true).Add(v => v.AuditorCommunication, null));

        query.WaitForAssertion(() => Assert.Contains("Query", query.Find(".mud-drawer").TextContent));
        communication.WaitForAssertion(() => Assert.Contains("Communication", communication.Find(".mud-drawer").TextContent));
    }

    [Fact]
    public void ReplyNeedsAMessageAndIsSentWithItsAttachment()
    {
        var cut = RenderSummary();
        // View opens comm-1, as the attachment path below shows.
        Click(cut, "View");

        // An empty message is refused before anything is sent.
        Click(cut, "SEND");
        WaitForToast("Please, write a message.");

        cut.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText("sampling dates", "dates.txt"));
        Type(cut, "Sampled on May 3.");
        Click(cut, "SEND");

        // comm-1 is seeded with one message, so 2 in the fifth cell of the first row means the
        // reply was stored.
        cut.WaitForAssertion(() => Assert.Equal("2", cut.FindAll("tbody tr")[0].QuerySelectorAll("td")[4].TextContent), TimeSpan.FromSeconds(10));
        Assert.Contains("Sampled on May 3.", cut.FindAll(".communication-message").Last().TextContent);
        Assert.Contains("dates.txt", cut.FindAll(".communication-message").Last().TextContent);
        // Attachments are stored under claims/{claim}/communications/{communication}/ in the blob
        // directory.
        Assert.True(File.Exists(Path.Combine(Backend.BlobDir, "claims/claim-2/communications/comm-1/dates.txt")));
    }

    [Fact]
    public void DraftIsSavedUpdatedSentAndCancelled()
    {
        var cut = RenderSummary();
        Click(cut, "View");
        Type(cut, "First words");

        Click(cut, "SAVE AS DRAFT");
        WaitForToast("The draft was saved.");
        Type(cut, "Better words");
        Click(cut, "UPDATE DRAFT");
        // The stored draft, not just the text box, must hold the new words.
        cut.WaitForAssertion(() => Assert.Contains("Better words", cut.FindComponent<BrideNex.Commons.Client.Models.Communication.CommunicationDraftMessage>().Instance.AuditorCommunication.PmDraft.Message));

        Click(cut, "CANCEL");
        // Cancelling asks for confirmation in a popover, which renders in the popover provider
        // rather than in cut.
        Click(Popovers, "Yes");
        WaitForToast("The draft was cancelled.");
        cut.WaitForAssertion(() => Assert.DoesNotContain("mud-drawer--open", cut.Find(".mud-drawer").ClassName));

        Click(cut, "View");
        Type(cut, "Sent from a draft");
        Click(cut, "SAVE AS DRAFT");
        // Once a draft is saved, the button reads UPDATE DRAFT.
        cut.WaitForAssertion(() => Assert.Contains("UPDATE DRAFT", cut.Find(".mud-drawer").TextContent), TimeSpan.FromSeconds(10));
        Click(cut, "SEND");
        cut.WaitForAssertion(() => Assert.Contains("Sent from a draft", cut.FindAll(".communication-message").Last().TextContent), TimeSpan.FromSeconds(10));
        // Sending clears the draft, so the button goes back to SAVE AS DRAFT.
        Assert.Contains("SAVE AS DRAFT", cut.Find(".mud-drawer").TextContent);
    }

    [Fact]
    public void ClosedCommunicationIsReadOnly()
    {
        var cut = RenderSummary(form: "communication", action: "comm-2");

        cut.WaitForAssertion(() => Assert.Contains("Communication COMM-2", cut.Find(".mud-drawer").TextContent), TimeSpan.FromSeconds(10));
        // comm-2 is closed, so it has no text box and no SEND.
        Assert.Empty(cut.FindAll(".mud-drawer textarea"));
        Assert.DoesNotContain("SEND", cut.Find(".mud-drawer").TextContent);
    }
}
