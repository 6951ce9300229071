/*
 * Exercises the plan pages that list greenhouse-gas entries (baseline and project, per commodity)
 * against an in-process backend seeded with one plan. Most tests render a page through RenderPage,
 * act on its cards, drawer or year selects, then read the stored plan back through Plan until the
 * change shows up. StoreProject and StoreBaselineYear1 replace a commodity's entries before a page
 * is rendered, so the page reads them from the plan it is given. Toasts collects snackbar messages
 * to check how a save ended. The last test renders the whole layout instead, to check the
 * navigation timeline and its counts.
 */
using Bunit;
using BrideNex.Commons.Client.CFT.GHG;
using BrideNex.Commons.Client.Commands;
using BrideNex.Commons.Client.Shared.Misc;
using BrideNex.Program.Manager.Client.Pages.PDRP;
using BrideNex.Program.Manager.Client.Pages.PDRP.GHG;
using BrideNex.Program.Manager.Client.Shared;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using Zaldetor.Model.Projects.PDRP;

namespace ProgramManager.Tests;

public class GhgTests : PortalTest
{
    /// <summary>
    /// Timeout handed to WaitForAssertion only in the layout test, where the layout must first load
    /// the plan itself.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    /// <summary>
    /// Builds one stored entry with two emission sources: the given kilograms as Fertiliser plus a
    /// fixed 250 kg of Fuel. So Entry("c-1", "Field 1", 15500, ...) totals 15750 kg, which a card
    /// shows as "Net CO2e: 15.75 t". The result key differs per commodity (cropResult, beefResult,
    /// ...). Every entry starts with status "approved".
    /// </summary>
    private static Dictionary<string, object> Entry(string id, string field, double kg, string result, string data = null)
    {
        var entry = new Dictionary<string, object>
        {
            ["id"] = id,
            ["status"] = "approved",
            ["fields"] = new[] { new { fieldName = field } },
            [result] = new { total_emissions = new[] { new { name = "Fertiliser", total_CO2e = kg }, new { name = "Fuel", total_CO2e = 250.0 } } },
        };
        // Only commodities that also keep crop data (potato, rice) pass a data key; each then gets
        // crop type "Russet", which the rice edit test relies on.
        if (data != null)
        {
            entry[data] = new { crop = new { type = "Russet" } };
        }

        return entry;
    }

    /// <summary>
    /// Seed for the backend: manager pm-1 is owner of project p-1, whose plan pdrp-1 is at version
    /// 1.2. The baseline has three years, with crop entries split over years 1 and 2, and beef
    /// using the annual average. The project year 2025 has two potato entries and one
    /// other-livestock entry.
    /// </summary>
    private static Dictionary<string, object> Data() => new()
    {
        ["users"] = new[] { User("pm-1", "Paula Manager") },
        ["projects"] = new[] { new { id = "p-1", partitionId = "own-1", titleComponents = new { entity = "Green Farm" } } },
        ["pmAccess"] = new[] { new { id = "a-1", pmId = "pm-1", projectId = "p-1", pmRole = "owner" } },
        ["pdrps"] = new[]
        {
            new
            {
                id = "pdrp-1", projectPeriodId = "period-1", projectId = "p-1", projectOwnerId = "own-1", status = "inProgress", majorVersion = 1, minorVersion = 2,
                baselineGhgQuantification = new
                {
                    baselineYears = new[] { 2021, 2022, 2023 },
                    crop = new
                    {
                        useAverage = false,
                        year1 = new[] { Entry("c-1", "Field 1", 15500, "cropResult"), Entry("c-2", "Field 2", 1750, "cropResult") },
                        year2 = new[] { Entry("c-3", "Field 3", 750, "cropResult") },
                    },
                    beef = new { useAverage = true, averageGhg = new[] { Entry("b-1", "North Pasture", 40750, "beefResult") } },
                },
                projectGhgQuantification = new
                {
                    projectYear = 2025,
                    potato = new { ghg = new[] { Entry("p-1", "Field 4", 2750, "potatoResult", "potatoData"), Entry("p-2", "Field 5", 750, "potatoResult", "potatoData") } },
                    otherLivestock = new { ghg = new[] { Entry("l-1", "Hill", 4750, "otherLivestockResult") } },
                },
            },
        },
    };

    /// <summary>
    /// Hands the seed to PortalTest, so each test starts from this same plan.
    /// </summary>
    public GhgTests() : base(Data())
    {
    }

    /// <summary>
    /// Runs the send on the thread pool and blocks for its result, so each call returns the plan as
    /// stored now, not the copy a page was rendered with.
    /// </summary>
    private ProjectDesignReviewPlan Plan() => Task.Run(() => Services.GetRequiredService<IMediator>()
        .Send(new GetPdrpRequestCommand { Id = "pdrp-1", PartitionId = "period-1" })).GetAwaiter().GetResult().Data.Pdrp;

    /// <summary>
    /// Messages of every snackbar shown so far, used to check a save's success or error toast.
    /// </summary>
    private IEnumerable<string> Toasts => Services.GetRequiredService<ISnackbar>().ShownSnackbars.Select(s => s.Message);

    /// <summary>
    /// Renders a page as the plan's layout does: by type, with the plan, the project and the manager's role.
    /// </summary>
    private IRenderedComponent<T> RenderPage<T>(string pmRole = "owner", string ghgId = null) where T : IComponent
    {
        // Keys must match the page's parameter names, since DynamicComponent passes them through
        // by name.
        var parameters = new Dictionary<string, object>
        {
            ["ProjectDesignReviewPlan"] = Plan(),
            ["Project"] = new Zaldetor.Model.Projects.Project { TitleComponents = new() { Entity = "Green Farm" } },
            ["PmRole"] = pmRole,
        };
        // GhgId is passed only when a test asks for it, so other renders carry no GhgId parameter
        // at all.
        if (ghgId != null)
        {
            parameters["GhgId"] = ghgId;
        }

        var cut = Render(b =>
        {
            // Rendered beside the page because MudBlazor components that use popovers, such as the
            // selects, need a provider in the tree.
            b.OpenComponent<MudPopoverProvider>(0);
            b.CloseComponent();
            b.OpenComponent<DynamicComponent>(1);
            b.AddAttribute(2, nameof(DynamicComponent.Type), typeof(T));
            b.AddAttribute(3, nameof(DynamicComponent.Parameters), parameters);
            b.CloseComponent();
        });
        // Returns the inner page, so tests reach its instance and parameters rather than the
        // wrapper.
        return cut.FindComponent<T>();
    }

    [Fact]
    public void BaselinePageListsTheYearsEntriesOrTheAnnualAverage()
    {
        var crop = RenderPage<BaselineCropQuantificationView>();

        // One tab per baseline year, labelled with the year, because crop has useAverage false.
        Assert.Equal(["2021", "2022", "2023"], crop.FindAll(".mud-tab").Select(t => t.TextContent.Trim()));
        // Only year 1's two entries are shown until another tab is chosen.
        Assert.Equal(2, crop.FindAll(".ghg-card").Count);
        // First card is c-1: 15500 + 250 kg = 15.75 t.
        Assert.Contains("Net CO2e: 15.75 t", crop.Find(".ghg-card").TextContent);
        Assert.Contains("Field 1", crop.Find(".ghg-card").TextContent);
        Assert.False(crop.FindComponent<MudCheckBox<bool>>().Instance.Value);

        // The second tab holds year 2, whose only entry is c-3.
        crop.FindAll(".mud-tab")[1].Click();
        crop.WaitForAssertion(() => Assert.Contains("Field 3", crop.Find(".ghg-card").TextContent));

        var beef = RenderPage<BaselineBeefQuantificationView>();
        // Beef uses the average, so the box is ticked and no year tabs are drawn.
        Assert.True(beef.FindComponent<MudCheckBox<bool>>().Instance.Value);
        Assert.Empty(beef.FindAll(".mud-tab"));
        // 40750 + 250 kg = 41000 kg, shown as 41 t.
        Assert.Contains("Net CO2e: 41 t", beef.Find(".ghg-card").TextContent);
    }

    [Fact]
    public void ProjectPageListsTheProjectYearsEntries()
    {
        var potato = RenderPage<ProjectPotatoQuantificationView>();

        Assert.Equal(2025, potato.FindComponent<ProjectGhgYearSelect>().Instance.ProjectYear);
        var cards = potato.FindAll(".ghg-card");
        Assert.Equal(2, cards.Count);
        // p-1 is 2750 + 250 = 3000 kg and p-2 is 750 + 250 = 1000 kg, in stored order.
        Assert.Contains("Net CO2e: 3 t", cards[0].TextContent);
        Assert.Contains("Net CO2e: 1 t", cards[1].TextContent);
    }

    /// <summary>
    /// Stores the entries of a project commodity, as its drawer does.
    /// </summary>
    private void StoreProject(string commodity, params Dictionary<string, object>[] ghg) => Task.Run(() => Services.GetRequiredService<IMediator>()
        .Send(new EditPdrpRequestCommand { Id = "pdrp-1", PartitionId = "period-1", Section = "projectGhgQuantification/" + commodity, Data = new(commodity, new { ghg }) })).GetAwaiter().GetResult();

    [Fact]
    public void ProjectRowsFollowThePagesEditRights()
    {
        // Crop, dairy and rice have no project entries in the seed, so each gets one before its
        // page is rendered.
        StoreProject("crop", Entry("c-1", "Field 1", 750, "cropResult"));
        StoreProject("dairy", Entry("d-1", "Barn", 750, "dairyResult"));
        StoreProject("rice", Entry("r-1", "Paddy", 750, "riceResult", "riceData"));

        ReadOnlyRows<ProjectCropQuantificationView>("crop");
        ReadOnlyRows<ProjectDairyQuantificationView>("dairy");
        ReadOnlyRows<ProjectRiceQuantificationView>("rice");

        // Button ids follow commodity_action_position, with the position counted from 1.
        void ReadOnlyRows<T>(string name) where T : IComponent
        {
            // A reviewer gets the view button on the first row but no edit button.
            var page = RenderPage<T>("reviewer");
            Assert.Empty(page.FindAll($"[zaldetor-id={name}_edit_1_btn]"));
            Assert.Single(page.FindAll($"[zaldetor-id={name}_view_1_btn]"));
        }
    }

    [Fact]
    public void ProjectTableFollowsAReloadedPlan()
    {
        StoreProject("crop", Entry("c-1", "Field 1", 750, "cropResult"));
        var crop = RenderPage<ProjectCropQuantificationView>();
        // The second store happens after rendering, so the page still holds the older plan until
        // it is handed a new one.
        StoreProject("crop", Entry("c-1", "Field 1", 750, "cropResult"), Entry("c-2", "Field 2", 750, "cropResult"));

        // Rendering again with a freshly fetched plan, as the layout does on refresh, must rebuild
        // the table from that plan.
        crop.Render(p => p.Add(v => v.ProjectDesignReviewPlan, Plan()));

        crop.WaitForAssertion(() => Assert.Contains("Field 2", crop.FindAll(".ghg-card")[1].TextContent));
    }

    [Fact]
    public void RiceEditOfASecondEntryOfTheSameCropTypeStoresIt()
    {
        // Both entries share crop type "Russet", so the edit must reach the second entry by
        // position, not by crop type.
        StoreProject("rice", Entry("r-1", "Paddy 1", 750, "riceResult", "riceData"), Entry("r-2", "Paddy 2", 750, "riceResult", "riceData"));
        var rice = RenderPage<ProjectRiceQuantificationView>();

        rice.Find("[zaldetor-id=rice_edit_2_btn]").Click();
        rice.Find("#ghg_crop_type_input").Change("Basmati");
        rice.Find("#ghg_save_btn").Click();

        // Only the second entry's crop type changes, and both ids keep their order.
        Eventually(() => Assert.Equal(["Russet", "Basmati"], Plan().ProjectGhgQuantification.Rice.Ghg.Select(g => g.RiceData.crop.type)));
        Assert.Equal(["r-1", "r-2"], Plan().ProjectGhgQuantification.Rice.Ghg.Select(g => g.Id));
    }

    [Fact]
    public void DeleteInACardsDrawerClosesItOnceTheSaveIsDone()
    {
        StoreProject("crop", Entry("c-1", "Field 1", 750, "cropResult"), Entry("c-2", "Field 2", 750, "cropResult"));
        var crop = RenderPage<ProjectCropQuantificationView>();
        crop.Find("[zaldetor-id=crop_edit_1_btn]").Click();
        // Closing the drawer shows up as a ChangeUrl call back to the crop page's address; this
        // counts those calls.
        var closed = () => JSInterop.Invocations.Count(i => i.Identifier == "ChangeUrl" && (string)i.Arguments[0] == "/pdrp/period-1/pdrp-1/projectCropQuantification");

        // The backend answers no command while its store is locked: the save takes its time.
        lock (Backend.Services.GetRequiredService<Backend.Store>())
        {
            crop.Find("#ghg_delete_btn").Click();
            // The delete is still waiting on the backend, so the drawer has not closed yet.
            Assert.Equal(0, closed());
        }

        // Once the lock is released, the save completes and the drawer closes exactly once.
        Eventually(() => Assert.Equal(1, closed()));
        Assert.Contains("Your changes were submitted.", Toasts);
        // c-1 was removed and c-2 kept.
        Assert.Equal(["c-2"], Plan().ProjectGhgQuantification.Crop.Ghg.Select(g => g.Id));
    }

    [Fact]
    public void ChangingTheBaselineOrProjectYearStoresIt()
    {
        var crop = RenderPage<BaselineCropQuantificationView>();
        var refreshed = 0;
        // Counts refresh requests, so the test can check that a stored year asks the layout to
        // reload exactly once.
        Services.GetRequiredService<BrideNex.Commons.Client.Services.IRefreshRequestService>().RefreshRequested += () => refreshed++;

        // Index 1 is the second baseline year's select; choosing 2020 replaces 2022 in place.
        crop.InvokeAsync(() => crop.FindComponents<MudSelect<int>>()[1].Instance.ValueChanged.InvokeAsync(2020));

        Eventually(() => Assert.Equal([2021, 2020, 2023], Plan().BaselineGhgQuantification.BaselineYears));
        Eventually(() => Assert.Equal(1, refreshed));

        var potato = RenderPage<ProjectPotatoQuantificationView>();
        // The project page has a single year select.
        potato.InvokeAsync(() => potato.FindComponent<MudSelect<int>>().Instance.ValueChanged.InvokeAsync(2026));

        Eventually(() => Assert.Equal(2026, Plan().ProjectGhgQuantification.ProjectYear));
    }

    [Fact]
    public void EditOnACardStoresWhatTheDrawerChanged()
    {
        var potato = RenderPage<ProjectPotatoQuantificationView>();

        // Opens the second potato entry. The drawer title joins entity, version major.minor,
        // section path and the entry's position counted from 1.
        potato.Find("[zaldetor-id=potato_edit_2_btn]").Click();
        Assert.Contains("Green Farm V1.2 / GHG / Project / Potato / Potato Quantification 2", potato.Find(".ghg-drawer.mud-drawer--open").TextContent);
        Assert.Equal("Field 5", potato.Find("#ghg_fields_input").GetAttribute("value"));
        // Input 0 of an emission row is the source name and input 1 its value, so this sets
        // Fertiliser to 1250 kg.
        potato.FindAll(".ghg-emission input")[1].Change("1250");
        potato.Find("#ghg_crop_type_input").Change("Yukon Gold");
        potato.Find("#ghg_save_btn").Click();

        Eventually(() =>
        {
            var stored = Plan().ProjectGhgQuantification.Potato.Ghg;
            Assert.Equal(["p-1", "p-2"], stored.Select(g => g.Id));
            Assert.Equal(1250, stored[1].PotatoResult.total_emissions[0].total_CO2e);
            Assert.Equal("Yukon Gold", stored[1].PotatoData.crop.type);
            // An edited entry that still has fields is marked pending.
            Assert.Equal("pending", stored[1].Status);
        });
        Eventually(() => Assert.Contains("Your changes were submitted.", Toasts));
        // The drawer form disappears once the save is done.
        potato.WaitForAssertion(() => Assert.Empty(potato.FindAll(".ghg-drawer .mud-form")));
    }

    [Fact]
    public void AnEntryWithoutFieldsIsStoredButNotMarkedPending()
    {
        var crop = RenderPage<BaselineCropQuantificationView>();

        crop.Find("[zaldetor-id=crop_edit_1_btn]").Click();
        // Clearing the field name leaves the entry without fields.
        crop.Find("#ghg_fields_input").Change("");
        crop.FindAll(".ghg-emission input")[1].Change("100");
        crop.Find("#ghg_save_btn").Click();

        Eventually(() => Assert.Equal(100, Plan().BaselineGhgQuantification.Crop.Year1[0].CropResult.total_emissions[0].total_CO2e));
        // Without fields, the edit is stored but the status stays "approved" instead of becoming
        // "pending".
        Assert.Equal("approved", Plan().BaselineGhgQuantification.Crop.Year1[0].Status);
    }

    [Fact]
    public void ApprovedPlanShowsItsEntriesReadOnly()
    {
        // Approves the whole plan through its status section before the page is rendered.
        Services.GetRequiredService<IMediator>().Send(new EditPdrpRequestCommand
        {
            Id = "pdrp-1", PartitionId = "period-1", Section = "status", Data = new("Status", "approved"),
        }).GetAwaiter().GetResult();
        var beef = RenderPage<BaselineBeefQuantificationView>();

        // On an approved plan even the owner gets no edit button, only view.
        Assert.Empty(beef.FindAll("[zaldetor-id=beef_edit_1_btn]"));
        beef.Find("[zaldetor-id=beef_view_1_btn]").Click();

        beef.WaitForAssertion(() => Assert.Contains("North Pasture", beef.Find(".ghg-drawer.mud-drawer--open").InnerHtml));
        // The drawer opened read-only, with no save button.
        Assert.Empty(beef.FindAll("#ghg_save_btn"));
    }

    /// <summary>
    /// Stores a commodity's baseline with the given number of entries in its first year.
    /// </summary>
    private void StoreBaselineYear1(string commodity, string result, int entries) => Services.GetRequiredService<IMediator>().Send(new EditPdrpRequestCommand
    {
        Id = "pdrp-1", PartitionId = "period-1", Section = "baselineGhgQuantification/" + commodity,
        Data = new("Baseline", new { year1 = Enumerable.Range(1, entries).Select(i => Entry($"{commodity}-{i}", $"Field {i}", 1000 * i, result)) }),
    }).GetAwaiter().GetResult();

    /// <summary>
    /// Stores one entry first, since not every commodity has baseline entries in the seed.
    /// </summary>
    private void AssertReviewerSeesReadOnlyRows<T>(string commodity, string result) where T : IComponent
    {
        StoreBaselineYear1(commodity, result, 1);
        var page = RenderPage<T>("reviewer");

        var buttons = page.FindAll(".ghg-card button").Select(b => b.TextContent.Trim()).ToList();
        // The card's only button is VIEW; there is no edit button.
        Assert.Equal(["VIEW"], buttons);
    }

    [Fact]
    public void BaselineEntriesOfEveryCommodityAreReadOnlyForAReviewer()
    {
        AssertReviewerSeesReadOnlyRows<BaselineCropQuantificationView>("crop", "cropResult");
        AssertReviewerSeesReadOnlyRows<BaselineDairyQuantificationView>("dairy", "dairyResult");
        AssertReviewerSeesReadOnlyRows<BaselineLivestockQuantificationView>("otherLivestock", "otherLivestockResult");
        AssertReviewerSeesReadOnlyRows<BaselinePotatoQuantificationView>("potato", "potatoResult");
        AssertReviewerSeesReadOnlyRows<BaselineRiceQuantificationView>("rice", "riceResult");
    }

    /// <summary>
    /// The plan stored meanwhile (e.g. by a co-manager) gains an entry, and the layout's refresh hands the page the new plan.
    /// </summary>
    private void AssertTableFollowsARefreshedPlan<T>(string commodity, string result) where T : BrideNex.Commons.Client.Shared.Projects.BasePDRPChangeRecord
    {
        StoreBaselineYear1(commodity, result, 1);
        var page = RenderPage<T>();
        // One entry is rendered and two are stored; the page sees the second only after the
        // re-render below.
        StoreBaselineYear1(commodity, result, 2);

        page.Render(p => p.Add(v => v.ProjectDesignReviewPlan, Plan()));

        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll(".ghg-card").Count));
    }

    [Fact]
    public void BaselineTableShowsTheEntriesOfARefreshedPlan()
    {
        AssertTableFollowsARefreshedPlan<BaselineCropQuantificationView>("crop", "cropResult");
        AssertTableFollowsARefreshedPlan<BaselineDairyQuantificationView>("dairy", "dairyResult");
        AssertTableFollowsARefreshedPlan<BaselineLivestockQuantificationView>("otherLivestock", "otherLivestockResult");
        AssertTableFollowsARefreshedPlan<BaselinePotatoQuantificationView>("potato", "potatoResult");
        AssertTableFollowsARefreshedPlan<BaselineRiceQuantificationView>("rice", "riceResult");
    }

    [Fact]
    public void LoadingOverlayGoesOnceTheBaselineYearsAreStored()
    {
        var potato = RenderPage<BaselinePotatoQuantificationView>();

        // Changes the second baseline year, as in the crop test, this time on the potato page.
        potato.InvokeAsync(() => potato.FindComponents<MudSelect<int>>()[1].Instance.ValueChanged.InvokeAsync(2020));

        Eventually(() => Assert.Equal([2021, 2020, 2023], Plan().BaselineGhgQuantification.BaselineYears));
        // The overlay shown while the years are stored must go away once the store is done.
        potato.WaitForAssertion(() => Assert.Empty(potato.FindComponents<LoadingOverlay>()));
    }

    [Fact]
    public void ReviewerViewsAnEntryReadOnly()
    {
        var potato = RenderPage<ProjectPotatoQuantificationView>("reviewer");

        Assert.Empty(potato.FindAll("[zaldetor-id=potato_edit_1_btn]"));
        potato.Find("[zaldetor-id=potato_view_1_btn]").Click();

        potato.WaitForAssertion(() => Assert.Contains("Field 4", potato.Find(".ghg-drawer.mud-drawer--open").InnerHtml));
        Assert.Empty(potato.FindAll("#ghg_save_btn"));
        Assert.Empty(potato.FindAll("#ghg_delete_btn"));
        // A reviewer also cannot change the project year.
        Assert.True(potato.FindComponent<MudSelect<int>>().Instance.Disabled);
    }

    [Fact]
    public void DeleteInTheDrawerRemovesTheEntry()
    {
        var crop = RenderPage<BaselineCropQuantificationView>();

        crop.Find("[zaldetor-id=crop_edit_1_btn]").Click();
        // Deletes the first year-1 entry, c-1.
        crop.Find("#ghg_delete_btn").Click();

        Eventually(() => Assert.Equal(["c-2"], Plan().BaselineGhgQuantification.Crop.Year1.Select(g => g.Id)));
        // Year 2 is untouched by a delete in year 1.
        Assert.Equal(["c-3"], Plan().BaselineGhgQuantification.Crop.Year2.Select(g => g.Id));
        // One card is left in the year-1 tab.
        crop.WaitForAssertion(() => Assert.Single(crop.FindAll(".ghg-card")));
    }

    [Fact]
    public void AddressOpensTheDrawerOnItsEntry()
    {
        // The address carries the entry id and the edit action, as a bookmarked link would.
        Navigation.NavigateTo("/pdrp/period-1/pdrp-1/baselineCropQuantification/c-2/crop/edit");

        var crop = RenderPage<BaselineCropQuantificationView>(ghgId: "c-2");

        crop.WaitForAssertion(() => Assert.Equal("Field 2", crop.Find("#ghg_fields_input").GetAttribute("value")));
        // The first baseline year may be labelled "Year 1" or with its year; mapping one to the
        // other lets the check accept either.
        Assert.Contains("Crop / 2021 / Crop Quantification 2", crop.Find(".ghg-drawer.mud-drawer--open").TextContent.Replace("Year 1", "2021"));
    }

    [Fact]
    public void AddressWithoutAnEntryOpensANewOneThatTheDrawerStores()
    {
        // An add address with no entry id opens an empty drawer.
        Navigation.NavigateTo("/pdrp/period-1/pdrp-1/projectOtherLivestockQuantification/livestock/add");

        var livestock = RenderPage<ProjectLivestockQuantificationView>();

        livestock.WaitForAssertion(() => Assert.Equal(string.Empty, livestock.Find("#ghg_fields_input").GetAttribute("value") ?? string.Empty));
        livestock.Find("#ghg_fields_input").Change("Goat Hill");
        // Adds an empty emission row, which the next two inputs fill in.
        livestock.FindAll(".mud-drawer--open button").Single(b => b.TextContent.Contains("ADD SOURCE")).Click();
        livestock.Find(".ghg-emission input").Change("Enteric fermentation");
        livestock.FindAll(".ghg-emission input")[1].Change("3000");
        livestock.Find("#ghg_save_btn").Click();

        Eventually(() =>
        {
            // A new entry is appended after the seeded one.
            var added = Plan().ProjectGhgQuantification.OtherLivestock.Ghg.Last();
            Assert.Equal("Goat Hill", added.Fields.Single().FieldName);
            Assert.Equal(3000, added.OtherLivestockResult.total_emissions.Single().total_CO2e);
            Assert.Equal("pending", added.Status);
        });
        Eventually(() => Assert.Contains("Your changes were submitted.", Toasts));
    }

    [Fact]
    public void FailedSaveShowsTheErrorToast()
    {
        var potato = RenderPage<ProjectPotatoQuantificationView>();
        // Points the page's plan at an id the backend does not hold, so the save fails.
        potato.Instance.ProjectDesignReviewPlan.Id = "gone";

        potato.Find("[zaldetor-id=potato_edit_1_btn]").Click();
        potato.Find("#ghg_save_btn").Click();

        Eventually(() => Assert.Contains("We were unable to process your submission. Please, try later.", Toasts));
    }

    [Fact]
    public void LayoutListsTheLivestockPagesWithTheirCounts()
    {
        Navigation.NavigateTo("/pdrp/period-1/pdrp-1/projectOtherLivestockQuantification");
        // Renders the real layout inside MainLayout, so it loads plan pdrp-1 itself and builds the
        // timeline.
        var cut = Render<MainLayout>(p => p.Add(l => l.Body, b =>
        {
            b.OpenComponent<ProjectDesignReviewPlanLayout>(0);
            b.AddAttribute(1, "PartitionId", "period-1");
            b.AddAttribute(2, "PdrpId", "pdrp-1");
            b.AddAttribute(3, "PageType", "projectOtherLivestockQuantification");
            b.CloseComponent();
        }));

        // The page body appears only after the layout has loaded the plan, hence the longer wait.
        cut.WaitForAssertion(() => Assert.Contains("OtherLivestock Quantification 1", cut.Markup), Wait);
        var livestock = cut.FindComponents<Timeline>().SelectMany(t => t.Instance.TimelineModel).Where(i => i.Content == "Other Livestock").ToList();
        // Other Livestock is listed once for the baseline and once for the project.
        Assert.Equal(["baselineLivestockQuantification", "projectOtherLivestockQuantification"], livestock.Select(i => i.PageTypeName));
        // The project page counts its single seeded entry, l-1.
        Assert.Equal([1], livestock[1].GHGCounts);

        // Clicking the list item moves to the baseline livestock page, whose heading then shows.
        cut.FindAll(".mud-list-item").First(i => i.TextContent.Contains("Other Livestock")).Click();
        cut.WaitForAssertion(() => Assert.Contains("Quantifying Baseline GHG - Livestocks", cut.Markup), Wait);
    }
}
