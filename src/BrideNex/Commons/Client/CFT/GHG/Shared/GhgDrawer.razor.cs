using BrideNex.Commons.Client.Commands;
using BrideNex.Commons.Client.Helper;
using BrideNex.Commons.Client.Services;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;
using Newtonsoft.Json;
using Zaldetor.Model.CFT.Misc;
using Zaldetor.Model.Projects.PDRP;
using Zaldetor.Model.Projects.PDRP.GHG;

namespace BrideNex.Commons.Client.CFT.GHG.Shared;

/// <summary>
/// The side drawer of one commodity's GHG entry: its fields and emission results, to look at or edit. An
/// entry edited from a card goes back through OnChange; without an OnChange the drawer stores it in the plan
/// itself, in the baseline year (YearOption) or project list its base component names.
/// </summary>
public abstract partial class GhgDrawer<TGhg>
{
    [Inject] private IMediator Mediatr { get; set; }
    [Inject] private ISnackbar Toaster { get; set; }
    [Inject] private IRefreshRequestService RefreshPage { get; set; }
    [Inject] private IJSRuntime JS { get; set; }

    [Parameter] public EventCallback OnDrawerClose { get; set; }
    [Parameter] public string YearOption { get; set; } = string.Empty;
    [Parameter] public EventCallback<TGhg> OnDelete { get; set; }
    [Parameter] public bool IsShow { get; set; }
    [Parameter] public List<GhgField> GhgSelectedField { get; set; } = new();
    [Parameter] public bool IsEditable { get; set; }
    [Parameter] public ProjectDesignReviewPlan ProjectDesignReviewPlan { get; set; } = new();
    [Parameter] public FormAction FormAction { get; set; }
    [Parameter] public EventCallback<(TGhg, bool)> OnChange { get; set; }
    [Parameter] public bool Open { get; set; }
    [Parameter] public EventCallback<bool> OpenChanged { get; set; }

    /// <summary>"Beef", "OtherLivestock", ...: the names of its section and data key.</summary>
    protected abstract string Commodity { get; }

    /// <summary>The segment of the drawer's address: "beef", "livestock", ...</summary>
    protected virtual string UriSegment => Commodity.ToLower();

    protected abstract BaselineQuantification<TGhg> Baseline { get; }

    protected abstract ProjectQuantification<TGhg> Project { get; }

    protected abstract GhgResult ResultOf(TGhg ghg);

    protected virtual CropData CropOf(TGhg ghg) => null;

    private MudForm form;
    private TGhg original;
    private TGhg entry = new();
    private string fieldNames = string.Empty;
    private string title = string.Empty;
    private string baseComponent = string.Empty;

    private bool ReadOnly => !IsEditable || FormAction == FormAction.View;

    private bool IsBaseline => baseComponent.StartsWith("baseline");

    private string PageUri => $"/pdrp/{ProjectDesignReviewPlan.ProjectPeriodId}/{ProjectDesignReviewPlan.Id}/{baseComponent}";

    /// <summary>
    /// Takes the entry to show (a new one when null) and, unless useDefaultBaseUri, puts the address that
    /// opens it into the browser's address bar.
    /// </summary>
    protected void PrepareEntry(TGhg ghg, string title, string baseComponent, string id, bool useDefaultBaseUri)
    {
        original = ghg;
        entry = ghg == null ? new TGhg { Id = Guid.NewGuid().ToString() } : JsonConvert.DeserializeObject<TGhg>(JsonConvert.SerializeObject(ghg));
        fieldNames = string.Join(", ", entry.Fields.Select(f => f.FieldName));
        this.title = title;
        this.baseComponent = baseComponent;
        if (!useDefaultBaseUri)
        {
            var action = ghg == null ? "add" : ReadOnly ? "view" : "edit";
            _ = JS.InvokeVoidAsync("ChangeUrl", $"{PageUri}/{(string.IsNullOrEmpty(id) ? string.Empty : id + "/")}{UriSegment}/{action}");
        }
    }

    private async Task OnOpenChanged(bool open)
    {
        if (!open)
        {
            await Close();
        }
    }

    private async Task Close()
    {
        Open = false;
        _ = JS.InvokeVoidAsync("ChangeUrl", PageUri);
        await OpenChanged.InvokeAsync(false);
        await OnDrawerClose.InvokeAsync();
    }

    private async Task Save()
    {
        entry.Fields = fieldNames.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(name => new GhgField { FieldName = name }).ToList();
        await form.Validate();
        if (OnChange.HasDelegate)
        {
            await OnChange.InvokeAsync((entry, form.IsValid));
        }
        else
        {
            await Store(form.IsValid);
        }

        await Close();
    }

    private async Task Delete()
    {
        await OnDelete.InvokeAsync(original);
        await Close();
    }

    /// <summary>
    /// Adds the entry to, or replaces it in, its list of the plan and saves that commodity's section.
    /// </summary>
    private async Task Store(bool isValidated)
    {
        if (isValidated)
        {
            entry.Status = "pending";
        }

        var list = !IsBaseline ? Project.Ghg : YearOption switch
        {
            "annualAverage" => Baseline.AverageGhg,
            "Year 2" => Baseline.Year2,
            "Year 3" => Baseline.Year3,
            "Year 1" => Baseline.Year1,
            _ => Baseline.UseAverage ? Baseline.AverageGhg : Baseline.Year1,
        };
        var index = list.FindIndex(x => x.Id == entry.Id);
        if (index < 0)
        {
            list.Add(entry);
        }
        else
        {
            list[index] = entry;
        }

        var part = IsBaseline ? "baseline" : "project";
        var response = await Mediatr.Send(new EditPdrpRequestCommand
        {
            Id = ProjectDesignReviewPlan.Id,
            PartitionId = ProjectDesignReviewPlan.ProjectPeriodId,
            Data = new KeyValuePair<string, object>($"{(IsBaseline ? "Baseline" : "Project")}{Commodity}Quantification", IsBaseline ? Baseline : (object)Project),
            Section = $"{part}GhgQuantification/{char.ToLower(Commodity[0])}{Commodity[1..]}",
        });
        if (response.Data.IsSuccess)
        {
            Toaster.Add("Your changes were submitted.", Severity.Success);
        }
        else
        {
            Toaster.Add("We were unable to process your submission. Please, try later.", Severity.Error);
        }

        RefreshPage.CallRequestRefresh();
    }
}
