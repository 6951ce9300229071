/*
 * Shows a plan's baseline measurements as a summary, a table of fields and a drawer with one
 * measurement's details. OnParametersSetAsync loads the measurements through MediatR from the
 * plan's baseline measurement ids into Measurements. The summary totals, the table rows and the
 * bulk download all read that one list. A row's View button first has the drawer prepare that
 * measurement, then flips viewMeasurementsView and re-renders. The drawer reference is captured
 * only when the tree is rendered, so the drawer has to render before a click can use it.
 */
using BlazorDownloadFile;
using Zaldetor.Model.Measurements;
using Zaldetor.Model.Projects;
using Zaldetor.Model.Projects.PDRP;
using Zaldetor.CosmosDB.Extensions;
using BrideNex.Commons.Client.Commands;
using BrideNex.Commons.Client.Input;
using BrideNex.Commons.Client.Shared.Misc;
using BrideNex.Shared;
using BrideNex.Shared.Responses.Base;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace BrideNex.Program.Manager.Client.Pages.PDRP
{
    public class MeasurementView : ComponentBase
    {
        /// <summary>
        /// SVG markup that is passed as the Icon of the "Download ALL Results" button.
        /// </summary>
        private const string DownloadIcon = "<g><path d=\"M0,0h24v24H0V0z\" fill=\"none\"/></g><g><path d=\"M18,2h-8L4,8v12c0,1.1,0.9,2,2,2h12c1.1,0,2-0.9,2-2V4C20,2.9,19.1,2,18,2z M12,17l-4-4h3V9.02L13,9v4h3L12,17z\"/></g>";

        [Parameter] public ProjectDesignReviewPlan ProjectDesignReviewPlan { get; set; } = new();
        [Parameter] public Project Project { get; set; } = new();
        [Parameter] public string PmRole { get; set; } = string.Empty;

        /// <summary>
        /// Starts empty and is swapped out whole by OnParametersSetAsync, so the summary shows
        /// zeros and the table shows its placeholder until a load succeeds.
        /// </summary>
        private List<Measurement> Measurements { get; set; } = new();
        [Inject] private ISnackbar Toaster { get; set; } = null!;
        [Inject] private IBlazorDownloadFileService DownloadFileService { get; set; } = null!;
        [Inject] private IMediator Mediatr { get; set; } = null!;
        /// <summary>
        /// Assigned by the reference capture in BuildRenderTree and stays null until the
        /// component's first render.
        /// </summary>
        private MeasurementsViewDrawer MeasurementsViewDrawer = null!;
        /// <summary>
        /// Bound two ways to the drawer's Open, so this also turns false when the drawer closes
        /// itself.
        /// </summary>
        public bool viewMeasurementsView = false;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudGrid>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<MudItem>(2);
                grid.AddAttribute(3, "lg", 12);
                grid.AddAttribute(4, "Class", "updatedate-tr-sticky mb-5");
                grid.AddAttribute(5, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<LastUpdatedTime>(6);
                    item.AddAttribute(7, "UpdatedAt", ProjectDesignReviewPlan.UpdatedAt.ToUnixTimestamp());
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(8);
                grid.AddAttribute(9, "lg", 12);
                grid.AddAttribute(10, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudText>(11);
                    item.AddAttribute(12, "Class", "mb-5");
                    item.AddAttribute(13, "Typo", Typo.h5);
                    item.AddAttribute(14, "ChildContent", (RenderFragment)(text =>
                    {
                        text.AddMarkupContent(15, "<b>Baseline Measurements</b>");
                    }));
                    item.CloseComponent();

                    item.OpenComponent<MudPaper>(16);
                    item.AddAttribute(17, "Class", "pa-4 mb-5");
                    item.AddAttribute(18, "Elevation", 0);
                    // The method group is cast to RenderFragment, so the totals are computed again
                    // from the current Measurements on every render.
                    item.AddAttribute(19, "ChildContent", (RenderFragment)BuildSummary);
                    item.CloseComponent();

                    item.OpenComponent<MudPaper>(20);
                    item.AddAttribute(21, "Class", "pa-4 mb-5");
                    item.AddAttribute(22, "Elevation", 0);
                    item.AddAttribute(23, "ChildContent", (RenderFragment)BuildMeasurementsTable);
                    item.CloseComponent();
                }));
                grid.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<MeasurementsViewDrawer>(24);
            builder.AddAttribute(25, "Open", viewMeasurementsView);
            // Writes the drawer's own open or close back into viewMeasurementsView, so the next
            // toggle in a row's View handler starts from the drawer's real state.
            builder.AddAttribute(26, "OpenChanged", EventCallback.Factory.Create<bool>(this, value => viewMeasurementsView = value));
            builder.AddComponentReferenceCapture(27, drawer => MeasurementsViewDrawer = (MeasurementsViewDrawer)drawer);
            builder.CloseComponent();
        }

        private void BuildSummary(RenderTreeBuilder builder)
        {
            // Adds up ComputedArea over all zones, converts the total with ToAcres and formats it
            // with "0.##", which drops trailing zeros: 12.50 shows as "12.5" and an empty list
            // shows "0".
            var totalArea = Measurements.Sum(x => x.Zone.ComputedArea).ToAcres().ToString("0.##");
            // For each result, Total30cm minus Total30cmError is taken and multiplied by 44/12,
            // the ratio that turns carbon mass into CO2 mass. For example, a result of 10 with an
            // error of 1 gives 9 × 44 / 12 = 33.
            var totalCo2 = Measurements.Sum(x => x.Results.Sum(r => (r.Total30cm - r.Total30cmError) * 44d / 12d)).ToString("0.##");

            BuildSummaryRow(builder, 0, "Total project area (acres)", totalArea);
            BuildSummaryRow(builder, 1, "CO2e tonnes in upper 30 cm", totalCo2);

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "mb-5 mt-5");
            builder.OpenComponent<LoadingButton>(4);
            builder.AddAttribute(5, "ButtonType", ButtonType.Button);
            builder.AddAttribute(6, "Variant", Variant.Filled);
            builder.AddAttribute(7, "Color", Color.Primary);
            builder.AddAttribute(8, "ShowIcon", true);
            builder.AddAttribute(9, "Icon", DownloadIcon);
            // Passed as Func<Task> so the button can await the download and show LoadingText until
            // it ends.
            builder.AddAttribute(10, "OnClickFunc", new Func<Task>(DownloadAllResults));
            builder.AddAttribute(11, "Text", "Download ALL Results");
            builder.AddAttribute(12, "LoadingText", "Downloading...");
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Wraps each row in a region with its own sequence, so the inner numbers 0–12 can be
        /// reused by every call without clashing (the summary passes 0 and 1).
        /// </summary>
        private static void BuildSummaryRow(RenderTreeBuilder builder, int sequence, string label, string value)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "center-content-vertical mb-5 mt-5");

            builder.OpenComponent<MudText>(2);
            builder.AddAttribute(3, "Class", "w-25");
            builder.AddAttribute(4, "Typo", Typo.subtitle1);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(text =>
            {
                text.OpenElement(6, "b");
                text.AddContent(7, label);
                text.CloseElement();
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudText>(8);
            builder.AddAttribute(9, "Class", "w-75 text-right");
            builder.AddAttribute(10, "Typo", Typo.subtitle1);
            builder.AddAttribute(11, "ChildContent", (RenderFragment)(text =>
            {
                text.AddContent(12, value);
            }));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseRegion();
        }

        private void BuildMeasurementsTable(RenderTreeBuilder builder)
        {
            // With no measurements, the placeholder is drawn in place of the table.
            if (!Measurements.Any())
            {
                builder.OpenComponent<NothingHere>(0);
                builder.AddAttribute(1, "Text", "No Records Found!");
                builder.CloseComponent();
                return;
            }

            builder.OpenComponent<MudTable<Measurement>>(2);
            builder.AddAttribute(3, "Elevation", 0);
            builder.AddAttribute(4, "Class", "mt-5 mb-5 table-text-align-left");
            builder.AddAttribute(5, "Items", Measurements);
            builder.AddAttribute(6, "Hover", false);
            builder.AddAttribute(7, "Bordered", false);
            builder.AddAttribute(8, "ColGroup", (RenderFragment)(cols =>
            {
                // Makes the field name column three quarters wide and the button column one
                // quarter wide.
                cols.AddMarkupContent(9, "<col class=\"w-75\">\r\n<col class=\"w-25\">");
            }));
            builder.AddAttribute(10, "RowTemplate", (RenderFragment<Measurement>)(context => row =>
            {
                row.OpenComponent<MudTd>(11);
                row.AddAttribute(12, "ChildContent", (RenderFragment)(cell =>
                {
                    cell.AddContent(13, context.FieldName);
                }));
                row.CloseComponent();

                row.OpenComponent<MudTd>(14);
                row.AddAttribute(15, "Style", "text-align: end;");
                row.AddAttribute(16, "ChildContent", (RenderFragment)(cell =>
                {
                    cell.OpenComponent<LoadingButton>(17);
                    cell.AddAttribute(18, "ButtonType", ButtonType.Button);
                    cell.AddAttribute(19, "Variant", Variant.Filled);
                    cell.AddAttribute(20, "Color", Color.Success);
                    // The handler waits for the drawer to load the clicked measurement before
                    // opening it. The drawer title combines the entity, the major.minor version
                    // and the field name: entity "A", version 2.1 and field "North" give "A V2.1 /
                    // Baseline Measurements / North".
                    cell.AddAttribute(21, "OnClick", EventCallback.Factory.Create<string>(this, async () =>
                    {
                        await MeasurementsViewDrawer.PrepareAsync(context, $"{Project.TitleComponents.Entity} V{ProjectDesignReviewPlan.MajorVersion}.{ProjectDesignReviewPlan.MinorVersion} / Baseline Measurements / {context.FieldName}");
                        // This is a toggle rather than a set to true, but the OpenChanged
                        // write-back keeps the flag false while the drawer is closed, so a click
                        // opens it.
                        viewMeasurementsView = !viewMeasurementsView;
                        // Re-renders so the changed flag reaches the drawer's Open parameter.
                        StateHasChanged();
                    }));
                    cell.AddAttribute(22, "Text", "View");
                    cell.AddAttribute(23, "LoadingText", "Opening...");
                    cell.AddAttribute(24, "ShowArrowIcon", true);
                    cell.CloseComponent();
                }));
                row.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Runs each time the parent supplies parameters, so it fetches again whenever the plan
        /// changes.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            // When the plan has no baseline measurements, no request is sent and the list is
            // emptied, so a plan change to an empty list leaves none of the previous fields on
            // screen.
            if (ProjectDesignReviewPlan.BaselineMeasurements.Count > 0)
            {
                // Asks for every baseline measurement in one request, using the ids in the plan's
                // order.
                var msResponse = await Mediatr.Send(new GetMeasurementsByIdsRequestCommand
                {
                    MeasurementId = ProjectDesignReviewPlan.BaselineMeasurements.Select(c => c.Id).ToArray()
                });

                // On failure the current list is kept and an error is shown.
                if (!msResponse.Data.IsSuccess)
                {
                    Toaster.Add("Failed to get measurements. Please, try again later.", Severity.Error);
                    return;
                }

                // A successful response replaces the whole list, so fields taken out of the plan
                // disappear.
                Measurements = msResponse.Data.Measurements;
            }
            else
            {
                Measurements = new();
            }
        }

        private async Task DownloadAllResults()
        {
            // Uses the ids of the measurements already loaded, not the plan's ids. If the last
            // load failed, these are the ids from the earlier successful load.
            var response = await Mediatr.Send(new DownloadAllResultsMapsRequestCommand
            {
                Ids = Measurements.Select(x => x.Id).ToList()
            });

            // On failure only a toast is shown and no file is saved.
            if (response.Data.IsSuccess)
            {
                // Saves the returned content as "All results.zip" with the zip MIME type, passing
                // FileMaxSizes.MB40 as the size argument.
                await DownloadFileService.DownloadFile($"All results.zip", response.Data.Content, FileMaxSizes.MB40, "application/zip");
            }
            else
            {
                //display error
                Toaster.Add("Cannot download all files", Severity.Error);
            }

        }
    }
}
