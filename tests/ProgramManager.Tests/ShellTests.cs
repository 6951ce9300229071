using Bunit;
using BrideNex.Commons.Client.Input;
using BrideNex.Program.Manager.Client;
using BrideNex.Program.Manager.Client.Shared;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Zaldetor.Model.Projects;
using Index = BrideNex.Program.Manager.Client.Pages.Index;

namespace ProgramManager.Tests;

public class ShellTests : PortalTest
{
    /// <summary>
    /// Seven projects, p-1 to p-7, listed by their PRJ- ids. Even ones are in progress, only p-2 is
    /// in AR, and only p-3 has "Prairie" in its title, so each filter in the tests picks a known
    /// subset.
    /// </summary>
    private static Dictionary<string, object> Data(string role = "programManager") => new()
    {
        ["users"] = new[] { User("pm-1", "Paula Manager", role) },
        ["projects"] = Enumerable.Range(1, 7).Select(i => new
        {
            id = $"p-{i}",
            partitionId = $"own-{i}",
            readableId = $"PRJ-{i}",
            title = i == 3 ? "Prairie Soil Carbon" : $"Farm project {i}",
            status = i % 2 == 0 ? "inProgress" : "new",
            country = i == 2 ? "AR" : "US",
            createdAt = $"2026-01-0{i}T00:00:00Z",
            updatedAt = $"2026-02-0{i}T00:00:00Z",
            projectOwner = new { id = $"own-{i}", name = $"Owner {i}" },
        }).ToArray(),
        // The manager sees every project but p-7.
        ["pmAccess"] = Enumerable.Range(1, 6).Select(i => new { id = $"a-{i}", pmId = "pm-1", projectId = $"p-{i}", pmRole = "owner" }).ToArray(),
    };

    public ShellTests() : base(Data())
    {
    }

    private IRenderedComponent<MainLayout> RenderLayout(RenderFragment body = null) =>
        Render<MainLayout>(p => p.Add(l => l.Body, body ?? (b => b.AddContent(0, "page"))));

    private IRenderedComponent<MainLayout> RenderProjectList()
    {
        var cut = RenderLayout(b => { b.OpenComponent<Index>(0); b.CloseComponent(); });
        // The rows arrive asynchronously; waiting for a cell keeps callers from reading an empty
        // table.
        cut.WaitForAssertion(() => Assert.NotEmpty(cut.FindAll("tbody tr td")), TimeSpan.FromSeconds(10));
        return cut;
    }

    private static string[] Ids(IRenderedComponent<MainLayout> cut) =>
        cut.FindAll("td[data-label='ID']").Select(td => td.TextContent).ToArray();

    [Fact]
    public void SignedInManagerSeesHisNameAndTheMenu()
    {
        var cut = RenderLayout();
        cut.WaitForAssertion(() => Assert.Contains("Paula Manager", cut.Find(".mud-appbar").TextContent), TimeSpan.FromSeconds(10));

        // The menu button may not be rendered yet, so the click is retried inside the wait.
        cut.WaitForAssertion(() => cut.Find(".mud-appbar .mud-menu button").Click());

        cut.WaitForAssertion(() =>
        {
            var items = cut.FindAll(".mud-popover-open .mud-list-item").Select(i => i.TextContent.Trim()).ToList();
            Assert.Contains("Projects", items);
            Assert.Contains("My Profile", items);
            Assert.Contains("Logout", items);
        });
    }

    [Fact]
    public void LogoutFromTheMenuSignsOut()
    {
        var cut = RenderLayout();
        cut.WaitForAssertion(() => Assert.Contains("Paula Manager", cut.Find(".mud-appbar").TextContent), TimeSpan.FromSeconds(10));
        cut.WaitForAssertion(() => cut.Find(".mud-appbar .mud-menu button").Click());

        // Single fails if the menu lists no Logout item or more than one.
        cut.WaitForAssertion(() => cut.FindAll(".mud-popover-open .mud-list-item").Single(i => i.TextContent.Contains("Logout")).Click());

        Eventually(() => Assert.EndsWith("/authentication/logout", Navigation.Uri));
    }

    [Fact]
    public void SignedOutVisitorSeesTheSignInPageAtTheAddressAskedFor()
    {
        Auth.SetNotAuthorized();
        Navigation.NavigateTo("/pin/p-1/pin-1");

        var cut = Render<App>();

        cut.WaitForAssertion(() => Assert.Contains("SIGN IN", cut.Markup));
        // The sign-in page is shown while the address stays the one asked for, with no redirect.
        Assert.EndsWith("/pin/p-1/pin-1", Navigation.Uri);
    }

    [Fact]
    public void ListShowsOnlyTheManagersProjectsAndPagesOnTheBackend()
    {
        var cut = RenderProjectList();

        // Six accessible projects in descending order, five per page: PRJ-7 never shows, and PRJ-1
        // lands alone on page two.
        Assert.Equal(["PRJ-6", "PRJ-5", "PRJ-4", "PRJ-3", "PRJ-2"], Ids(cut));
        Assert.Contains("1-5 of 6", cut.Markup);
        Assert.Contains("Owner 4", cut.Markup);

        // Component methods must run on the renderer's dispatcher, hence InvokeAsync.
        cut.InvokeAsync(() => cut.FindComponent<MudTable<Project>>().Instance.NavigateTo(Page.Next));

        cut.WaitForAssertion(() => Assert.Equal(["PRJ-1"], Ids(cut)), TimeSpan.FromSeconds(10));
    }

    [Fact]
    public void SearchCountryAndStatusNarrowTheList()
    {
        var cut = RenderProjectList();

        // AR matches only p-2.
        cut.InvokeAsync(() => cut.FindComponent<Country>().Instance.GetCountryCode.InvokeAsync("AR"));
        cut.WaitForAssertion(() => Assert.Equal(["PRJ-2"], Ids(cut)), TimeSpan.FromSeconds(10));

        // An empty code clears the country filter, so the status filter below applies to all six
        // projects.
        cut.InvokeAsync(() => cut.FindComponent<Country>().Instance.GetCountryCode.InvokeAsync(""));
        // Relies on the status filter being the last string select rendered.
        cut.InvokeAsync(() => cut.FindComponents<MudSelect<string>>().Last().Instance.SelectedValuesChanged.InvokeAsync(["In Progress"]));
        cut.WaitForAssertion(() => Assert.Equal(["PRJ-6", "PRJ-4", "PRJ-2"], Ids(cut)), TimeSpan.FromSeconds(10));

        // The search box is taken as the first input. p-3, the only "Prairie" project, is new, so
        // in progress plus "prairie" leaves nothing.
        cut.WaitForAssertion(() => cut.Find("input").Input("prairie"));
        cut.WaitForAssertion(() => Assert.Contains("No Projects yet", cut.Markup), TimeSpan.FromSeconds(10));
    }

    [Fact]
    public void FilterHidesAndShowsTheFilterBar()
    {
        var cut = RenderProjectList();

        ToggleFilter(cut, shown: false);
        ToggleFilter(cut, shown: true);
    }

    /// <summary>
    /// Clicks Filter until the bar is in the given state: a click can meet a table that is still re-rendering.
    /// </summary>
    private static void ToggleFilter(IRenderedComponent<MainLayout> cut, bool shown)
    {
        cut.WaitForAssertion(() =>
        {
            // Click only while the bar is still in the old state, so a retry after a click that
            // took effect does not toggle it back.
            if (cut.FindComponents<Country>().Count == (shown ? 0 : 1))
            {
                cut.Find("div.c-pointer").Click();
            }

            Assert.Equal(shown ? 1 : 0, cut.FindComponents<Country>().Count);
        }, TimeSpan.FromSeconds(10));
    }
}

public class NonManagerTests : PortalTest
{
    public NonManagerTests() : base(new() { ["users"] = new[] { User("au-1", "Aldo Auditor", "auditor") } }, "oid-au-1", "Aldo Auditor")
    {
    }

    [Fact]
    public void UserWhoIsNotAProgramManagerIsSignedOutAgain()
    {
        // The only seeded user has the auditor role, so the layout signs them out.
        var cut = Render<MainLayout>(p => p.Add(l => l.Body, b => b.AddContent(0, "page")));

        Eventually(() => Assert.EndsWith("/authentication/logout", Navigation.Uri));
    }
}
