using System.Text.Json.Nodes;
using Backend;
using Bunit;
using BrideNex.Commons.Client.Commands;
using BrideNex.Program.Manager.Client.Pages.PDRP;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;

namespace ProgramManager.Tests;

/// <summary>
/// A plan of project p-2 with sections in several states, and the manager's role on the project.
/// </summary>
public abstract class PdrpTest : PortalTest
{
    protected const string Button = "button.mud-button-root";

    private static Dictionary<string, object> Data(string planStatus, string role) => new()
    {
        ["users"] = new[] { User("pm-1", "Paula Manager") },
        ["projects"] = new[] { new { id = "p-2", partitionId = "own-2", title = "Pampas", titleComponents = new { entity = "Pampas" } } },
        ["pmAccess"] = new[] { new { id = "a-1", pmId = "pm-1", projectId = "p-2", pmRole = role } },
        ["pdrps"] = new[]
        {
            new
            {
                id = "pdrp-1", projectPeriodId = "period-1", projectId = "p-2", projectOwnerId = "own-2", status = planStatus, minorVersion = 3,
                relationWithRegenerativeAg = new { status = "pending", updatedAt = 0, description = "Cover crops since 2019." },
                investmentAnalysis = new { status = "pending", updatedAt = 0, description = "" },
                riskAssessment = new { status = "inProgress", updatedAt = 0, description = "Drought." },
            },
        },
    };

    protected PdrpTest(string planStatus = "inProgress", string role = "owner") : base(Data(planStatus, role))
    {
        Role = role;
    }

    private string Role { get; }

    protected JsonObject StoredPlan => Backend.Services.GetRequiredService<Backend.Store>().Find("pdrps", p => p.Str("id") == "pdrp-1");

    protected IEnumerable<string> Toasts => Services.GetRequiredService<ISnackbar>().ShownSnackbars.Select(s => s.Message);

    /// <summary>
    /// A section view with what the layout hands it: the stored plan, its project and the manager's role.
    /// </summary>
    protected IRenderedComponent<DynamicComponent> RenderSection<TView>()
    {
        var mediator = Services.GetRequiredService<IMediator>();
        var plan = mediator.Send(new GetPdrpRequestCommand { Id = "pdrp-1", PartitionId = "period-1" }).Result.Data.Pdrp;
        var project = mediator.Send(new GetProjectRequestCommand { ProjectId = "p-2" }).Result.Data.Project;
        return Render<DynamicComponent>(p => p.Add(d => d.Type, typeof(TView)).Add(d => d.Parameters, new Dictionary<string, object>
        {
            ["ProjectDesignReviewPlan"] = plan, ["Project"] = project, ["PmRole"] = Role,
        }));
    }
}

public class PdrpSectionTests : PdrpTest
{
    [Fact]
    public void ApprovingAPendingSectionStoresItApprovedWithItsTime()
    {
        var cut = RenderSection<ProjectRelationWithRegenerativeAgView>();
        Assert.Contains("Cover crops since 2019.", cut.Find("textarea").TextContent);

        cut.Find(Button).Click();

        cut.WaitForAssertion(() => Assert.Contains("The section was approved.", Toasts), TimeSpan.FromSeconds(10));
        var section = StoredPlan["relationWithRegenerativeAg"]!;
        Assert.Equal("approved", section.Str("status"));
        Assert.True(section["updatedAt"]!.GetValue<long>() > 0);
        Assert.Equal(3, StoredPlan["minorVersion"]!.GetValue<int>());
    }

    [Fact]
    public void AnInvalidPendingSectionCannotBeApproved()
    {
        var cut = RenderSection<ProjectInvestmentAnalysisView>();

        Assert.Empty(cut.FindAll(Button));
    }

    [Fact]
    public void SavingStoresTheSectionApprovedWithANewVersionAndItsChangeRecord()
    {
        var cut = RenderSection<ProjectRiskAssessmentView>();

        cut.Find("textarea").Change("Drought and floods.");
        cut.Find(Button).Click();

        cut.WaitForAssertion(() => Assert.Contains("Your changes were submitted.", Toasts), TimeSpan.FromSeconds(10));
        Assert.Equal("Drought and floods.", StoredPlan["riskAssessment"].Str("description"));
        Assert.Equal("approved", StoredPlan["riskAssessment"].Str("status"));
        Assert.Equal(4, StoredPlan["minorVersion"]!.GetValue<int>());
        cut.WaitForAssertion(() =>
        {
            var record = Backend.Services.GetRequiredService<Backend.Store>().All("pdrpChangeRecords").Single();
            Assert.Equal("Project Risk Assessment", record.Str("section"));
            Assert.Equal("Drought.", record["properties"]![0].Str("oldValue"));
        });
    }

    [Fact]
    public void AnInvalidFormIsRefusedWithItsMessage()
    {
        var cut = RenderSection<ProjectRiskAssessmentView>();

        cut.Find("textarea").Change("");
        cut.Find(Button).Click();

        cut.WaitForAssertion(() => Assert.Contains("This field is required.", cut.Markup));
        Assert.Equal("inProgress", StoredPlan["riskAssessment"].Str("status"));
        Assert.Empty(Toasts);
    }
}

public class PdrpReviewerTests() : PdrpTest(role: "reviewer")
{
    [Fact]
    public void AReviewerCanNeitherSaveNorApprove()
    {
        Assert.Empty(RenderSection<ProjectRiskAssessmentView>().FindAll(Button));
        Assert.Empty(RenderSection<ProjectRelationWithRegenerativeAgView>().FindAll(Button));
    }
}

public class PdrpApprovedPlanTests() : PdrpTest("approved")
{
    [Fact]
    public void NothingCanBeSavedOnAnApprovedPlan()
    {
        var cut = RenderSection<ProjectRiskAssessmentView>();

        Assert.Empty(cut.FindAll(Button));
        Assert.True(cut.Find("textarea").HasAttribute("readonly"));
    }
}
