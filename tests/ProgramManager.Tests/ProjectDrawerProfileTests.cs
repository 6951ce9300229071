using Bunit;
using BrideNex.Program.Manager.Client.Pages;
using BrideNex.Program.Manager.Client.Pages.SignIn;
using BrideNex.Program.Manager.Client.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Index = BrideNex.Program.Manager.Client.Pages.Index;

namespace ProgramManager.Tests;

public class ProjectDrawerProfileTests : PortalTest
{
    /// <summary>
    /// One project with one period: pdrp-2a rejected and pdrp-2b in progress, plus a claim whose
    /// report backs "Auditor Report".
    /// </summary>
    private static Dictionary<string, object> Data() => new()
    {
        ["users"] = new[] { User("pm-1", "Paula Manager") },
        ["projects"] = new[]
        {
            new { id = "p-2", partitionId = "own-2", readableId = "PRJ-0002", title = "Pampas Cover Crop Programme", status = "inProgress",
                country = "AR", updatedAt = "2026-11-02T15:30:00Z", projectOwner = new { id = "own-2", name = "Lucia Pampa" },
                titleComponents = new { entity = "Pampas Farms" } },
        },
        ["pmAccess"] = new[] { new { id = "a-2", pmId = "pm-1", projectId = "p-2", pmRole = "owner" } },
        ["pins"] = new[] { new { id = "pin-2", projectId = "p-2", projectOwnerId = "own-2", status = "approved", updatedAt = "2026-06-02T10:00:00Z" } },
        ["projectPeriods"] = new[]
        {
            new { id = "period-2", projectId = "p-2", pdrps = new[] { new { pdrpId = "pdrp-2a", status = "rejected" }, new { pdrpId = "pdrp-2b", status = "inProgress" } } },
        },
        ["pdrps"] = new[]
        {
            new { id = "pdrp-2a", projectPeriodId = "period-2", projectId = "p-2", projectOwnerId = "own-2", status = "rejected", updatedAt = "2026-08-15T12:00:00Z" },
            new { id = "pdrp-2b", projectPeriodId = "period-2", projectId = "p-2", projectOwnerId = "own-2", status = "inProgress", updatedAt = "2026-11-28T16:45:00Z" },
        },
        ["creditClaims"] = new[] { new { id = "claim-2", projectPeriodId = "period-2", fcruClaim = new { report = "claims/claim-2/report.pdf" } } },
    };

    /// <summary>
    /// Pages find the sign-in authority and their default HttpClient at the in-memory backend.
    /// </summary>
    public ProjectDrawerProfileTests() : base(Data())
    {
        Services.AddSingleton<IConfiguration>(new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string> { ["Oidc:Authority"] = Backend.Server.BaseAddress.ToString() }).Build());
        Services.AddHttpClient(Options.DefaultName).ConfigurePrimaryHttpMessageHandler(() => Backend.Server.CreateHandler());
    }

    /// <summary>
    /// Pages render as MainLayout's Body so the layout's drawer exists; one literal sequence number
    /// per source line is what the render tree expects, even inside the loop.
    /// </summary>
    private IRenderedComponent<MainLayout> RenderPage<T>(params (string Name, object Value)[] parameters) where T : IComponent =>
        Render<MainLayout>(p => p.Add(l => l.Body, b =>
        {
            b.OpenComponent<T>(0);
            foreach (var (name, value) in parameters)
            {
                b.AddAttribute(1, name, value);
            }

            b.CloseComponent();
        }));

    private IRenderedComponent<MainLayout> OpenDrawer()
    {
        var cut = RenderPage<Index>();
        // The seed lists one project, so exactly one row has a View button.
        cut.WaitForAssertion(() => cut.FindAll("tbody button").Single(b => b.TextContent.Contains("View")).Click(), TimeSpan.FromSeconds(10));
        // The backend has copied its seed files by now: the blob folder is its own seed folder in tests.
        Directory.CreateDirectory(Path.Combine(Backend.BlobDir, "claims/claim-2"));
        File.WriteAllText(Path.Combine(Backend.BlobDir, "claims/claim-2/report.pdf"), "%PDF report");
        cut.WaitForAssertion(() => Assert.Contains("mud-drawer--open", cut.Find(".mud-drawer").ClassName), TimeSpan.FromSeconds(10));
        return cut;
    }

    /// <summary>
    /// Exact text: "Project Design and Review Plan" must not match "View Project Design and Review
    /// Plan".
    /// </summary>
    private static AngleSharp.Dom.IElement Button(IRenderedComponent<MainLayout> cut, string text) =>
        cut.FindAll(".mud-drawer button").First(b => b.TextContent.Trim() == text);

    [Fact]
    public void ViewOpensTheProjectDrawerWithPinPdrpAndHistory()
    {
        var module = JSInterop.SetupModule("./_content/BlazorDownloadFile/download.js");
        var cut = OpenDrawer();

        var drawer = cut.Find(".mud-drawer").TextContent;
        Assert.Contains("Projects / Pampas Farms", drawer);
        Assert.Contains("Pampas Cover Crop Programme", drawer);
        Assert.Contains("Approved", drawer);
        // The date shown is the in-progress PDRP's update, not the project's.
        Assert.Contains("11/28/2026", drawer);
        Assert.Contains("Project Design and Review Plan History", drawer);

        cut.WaitForAssertion(() => Button(cut, "View Project Interest Note").Click());
        cut.WaitForAssertion(() => Button(cut, "View Project Design and Review Plan").Click());
        // PIN and current PDRP open in new windows through the JS "open" call, in click order.
        Eventually(() => Assert.Equal(["/pin/p-2/pin-2", "/pdrp/period-2/pdrp-2b"],
            JSInterop.Invocations.Where(i => i.Identifier == "open").Select(i => i.Arguments[0])));

        cut.WaitForAssertion(() => Button(cut, "Auditor Report").Click());
        // The report is saved under the last part of its stored path.
        Eventually(() => Assert.Equal("report.pdf", module.VerifyInvoke("save").Arguments[0]));

        cut.WaitForAssertion(() => Button(cut, "Project Design and Review Plan").Click());
        // The history entry navigates to the rejected pdrp-2a.
        Eventually(() => Assert.EndsWith("/pdrp/period-2/pdrp-2a", Navigation.Uri));

        cut.WaitForAssertion(() => cut.Find(".mud-drawer button[aria-label='close']").Click());
        cut.WaitForAssertion(() => Assert.DoesNotContain("mud-drawer--open", cut.Find(".mud-drawer").ClassName));
        // Closing and opening again must still work.
        cut.WaitForAssertion(() => cut.FindAll("tbody button").Single(b => b.TextContent.Contains("View")).Click());
        cut.WaitForAssertion(() => Assert.Contains("mud-drawer--open", cut.Find(".mud-drawer").ClassName), TimeSpan.FromSeconds(10));
    }

    [Fact]
    public void AddressWithProjectAndOwnerOpensItsDrawerAndReadsRoot()
    {
        // ProjectId and PartId in the address open that project's drawer on load.
        var cut = RenderPage<Index>(("ProjectId", "p-2"), ("PartId", "own-2"));

        cut.WaitForAssertion(() => Assert.Contains("mud-drawer--open", cut.Find(".mud-drawer").ClassName), TimeSpan.FromSeconds(10));
        Assert.Contains("Pampas Cover Crop Programme", cut.Find(".mud-drawer").TextContent);
        // Every ChangeUrl call resets the address to the root.
        Eventually(() => Assert.All(JSInterop.VerifyInvoke("ChangeUrl", JSInterop.Invocations.Count(i => i.Identifier == "ChangeUrl")),
            i => Assert.Equal("/", i.Arguments[0])));
    }

    [Fact]
    public void MyProfileShowsTheManagersNameAndCard()
    {
        var cut = RenderPage<MyProfile>();

        cut.WaitForAssertion(() => Assert.Equal("Paula Manager", cut.Find("h5 b").TextContent), TimeSpan.FromSeconds(10));
        Assert.Contains("pm-1@example.com", cut.FindAll(".mud-card input").Select(i => i.GetAttribute("value")));
    }

    [Fact]
    public void ForgotPasswordSendsTheResetOfASeededUser()
    {
        Render<Login>().Find("[zaldetor-id='forgot_password_btn']").Click();
        Assert.EndsWith("/forgot-password", Navigation.Uri);

        var cut = Render<ForgotPassword>();
        cut.Find("input").Change("pm-1@example.com");
        cut.FindAll("button").Single(b => b.TextContent.Contains("SEND")).Click();

        Eventually(() => Assert.EndsWith("/forgot-password-success", Navigation.Uri));
        Assert.Contains("We sent you a link to reset your password", Render<ForgotPasswordSuccess>().Markup);
    }

    [Theory]
    [InlineData("", "Please, enter your e-mail.")]
    [InlineData("paula", "Please, enter a valid e-mail.")]
    [InlineData("nobody@example.com", "No user has this e-mail.")]
    public void ForgotPasswordRefusesEmptyMalformedAndUnknownEmails(string email, string message)
    {
        var cut = Render<ForgotPassword>();
        cut.Find("input").Change(email);
        cut.FindAll("button").Single(b => b.TextContent.Contains("SEND")).Click();

        cut.WaitForAssertion(() => Assert.Contains(message, cut.Markup), TimeSpan.FromSeconds(10));
        // A refused email leaves the page where it was.
        Assert.EndsWith("/", Navigation.Uri);
    }

    [Fact]
    public void AuditorReportOfAPeriodWithoutClaimShowsTheFailure()
    {
        // Written before the drawer opens, so period-2 has no claim when the report is requested.
        File.WriteAllText(Path.Combine(Backend.DataDir, "creditClaims.json"), "[]");
        var cut = OpenDrawer();

        cut.WaitForAssertion(() => Button(cut, "Auditor Report").Click());

        cut.WaitForAssertion(() => Assert.Contains("Failed to get Rejected PDPR. Please, try again later.", cut.Markup), TimeSpan.FromSeconds(10));
    }
}
