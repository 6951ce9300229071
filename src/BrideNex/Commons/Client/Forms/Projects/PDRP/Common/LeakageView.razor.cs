/*
 * Shows and edits the Leakage section of a project design review plan, with the render tree built
 * by hand. On every parameter update the form model is rebuilt from the plan's stored Leakage
 * data, and editability is worked out from the plan status and PmRole. Saving validates the
 * captured MudForm and records the change history. It then replaces the stored section, now marked
 * approved, and sends it through MediatR before asking for a page refresh.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using BrideNex.Commons.Client.Forms.Projects.PDRP.Model;
using MudBlazor;
using Zaldetor.CosmosDB.Extensions;
using BrideNex.Commons.Client.Commands;
using BrideNex.Commons.Client.Forms.Projects.InfoBoxes;
using BrideNex.Commons.Client.Input;
using BrideNex.Commons.Client.Services;
using BrideNex.Commons.Client.Shared.Misc;
using BrideNex.Commons.Client.Shared.Projects;
using Microsoft.JSInterop;

namespace BrideNex.Commons.Client.Forms.Projects.PDRP.Common;

public class LeakageView : BasePDRPChangeRecord
{
    /// <summary>
    /// Set only in OnParametersSet and passed to LeakageForm; it is true when the plan isn't
    /// approved and the role isn't reviewer.
    /// </summary>
    private bool isEditable;

    /// <summary>
    /// Holds a placeholder until the first render, when the reference capture replaces it with the
    /// live form that OnSave validates.
    /// </summary>
    private MudForm formApplicant = new();
    private LeakageFormModel.LeakageFluentValidator leakageFluentValidator = new();
    private LeakageFormModel leakage = new LeakageFormModel();

    [Inject]
    private IJSRuntime JsRuntime { get; set; }

    [Inject]
    private ISnackbar Toaster { get; set; }

    [Inject]
    private IRefreshRequestService RefreshPage { get; set; }

    [Parameter]
    public string PmRole { get; set; } = string.Empty;

    private bool canSave;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals so Blazor's diff can match frames between renders;
        // computed or repeated numbers would break that matching.
        builder.OpenComponent<MudItem>(0);
        builder.AddAttribute(1, "lg", 12);
        builder.AddAttribute(2, "Class", "updatedate-tr-sticky mb-5");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(itemBuilder =>
        {
            itemBuilder.OpenComponent<LastUpdatedTime>(4);
            itemBuilder.AddAttribute(5, "UpdatedAt", ProjectDesignReviewPlan.Leakage.UpdatedAt);
            itemBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        builder.AddMarkupContent(6, "\r\n\r\n");

        builder.OpenComponent<PMSectionStatusInfoBox>(7);
        builder.AddAttribute(8, "IsEditable", true);
        builder.AddAttribute(9, "Status", ProjectDesignReviewPlan.Leakage.Status);
        builder.CloseComponent();

        builder.AddMarkupContent(10, "\r\n\r\n");

        builder.OpenComponent<MudForm>(11);
        builder.AddAttribute(12, "Model", leakage);
        builder.AddAttribute(13, "Validation",
            (Func<object, string, Task<IEnumerable<string>>>)leakageFluentValidator.ValidateValue);
        builder.AddAttribute(14, "ChildContent", (RenderFragment)(formBuilder =>
        {
            formBuilder.OpenComponent<LeakageForm>(15);
            formBuilder.AddAttribute(16, "LeakageInput", leakage);
            formBuilder.AddAttribute(17, "IsEditable", isEditable);
            formBuilder.CloseComponent();
        }));
        builder.AddComponentReferenceCapture(18, value => formApplicant = (MudForm)value);
        builder.CloseComponent();

        if (canSave)
        {
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "mt-10");
            builder.OpenComponent<LoadingButton>(21);
            builder.AddAttribute(22, "ButtonType", ButtonType.Button);
            builder.AddAttribute(23, "Variant", Variant.Filled);
            builder.AddAttribute(24, "Color", Color.Primary);
            builder.AddAttribute(25, "OnClick", EventCallback.Factory.Create<string>(this, OnSave));
            builder.AddAttribute(26, "Text", "Save");
            builder.AddAttribute(27, "LoadingText", "Saving");
            builder.CloseComponent();
            builder.CloseElement();
        }
    }

    protected override void OnParametersSet()
    {
        // Runs on every parameter update, so any unsaved edits in the form are replaced by a fresh
        // copy of the stored Leakage section.
        leakage = new LeakageFormModel(ProjectDesignReviewPlan.Leakage);

        // For example, plan status "draft" with role "manager" gives true, while an "approved"
        // plan or a "reviewer" role gives false; both comparisons are exact and case-sensitive.
        isEditable = ProjectDesignReviewPlan.Status != "approved" && PmRole != "reviewer";

        canSave = isEditable;
    }

    public async Task OnSave()
    {
        await formApplicant.Validate();
        if (formApplicant.IsValid)
        {
            await JsRuntime.InvokeVoidAsync("ScrollToTop");

            // The history must be taken before the next line overwrites
            // ProjectDesignReviewPlan.Leakage, because it compares the edited model against the
            // old stored values.
            var properties = LeakageFormModel.GetChangerHistory("Leakage", leakage, ProjectDesignReviewPlan.Leakage);

            ProjectDesignReviewPlan.Leakage = leakage.ToDbEntity();
            ProjectDesignReviewPlan.Leakage.Status = "approved";
            ProjectDesignReviewPlan.Leakage.UpdatedAt = DateTime.UtcNow.ToUnixTimestamp();

            try
            {
                var result = await Mediatr.Send(new EditPdrpRequestCommand()
                {
                    Id = ProjectDesignReviewPlan.Id,
                    PartitionId = ProjectDesignReviewPlan.ProjectPeriodId,
                    Data = new("Leakage", ProjectDesignReviewPlan.Leakage),
                    Section = "leakage"
                });

                if (!result.Data.IsSuccess)
                {
                    // Throwing sends a rejected response into the same catch and error toast as a
                    // transport failure, and skips the change record.
                    throw new Exception("The server was unable to process this request. Please, try later.");
                }

                CreatePDRPChangeRecord(properties, "Leakage", true);

                Toaster.Add("Your changes were submitted.", Severity.Success);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);

                Toaster.Add("We were unable to process your submission. Please, try later.", Severity.Error);
            }

            // Runs after both success and failure; it is skipped only when validation fails.
            RefreshPage.CallRequestRefresh();
        }
    }
}
