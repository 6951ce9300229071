/*
 * Shows the project-area ownership section of a design review plan as a read-only view: the
 * last-updated time, a status box, a non-editable form, and either an approve button or an
 * approval status box. Each time parameters are set, a form model is rebuilt from the plan and
 * validated, and the result decides whether approval is offered. Approving changes the status and
 * timestamp locally, sends two edit commands through the mediator at the same time, reports the
 * outcome in a snackbar and then requests a page refresh. Document downloads fetch file content
 * through the mediator and pass it to the download service as a PDF.
 */
using BlazorDownloadFile;
using Zaldetor.CosmosDB.Extensions;
using Zaldetor.Model.Projects.PDRP;
using BrideNex.Commons.Client.Commands;
using BrideNex.Commons.Client.Forms.Projects.InfoBoxes;
using BrideNex.Commons.Client.Forms.Projects.PIN;
using BrideNex.Commons.Client.Forms.Projects.PIN.Model;
using BrideNex.Commons.Client.Input;
using BrideNex.Commons.Client.Services;
using BrideNex.Commons.Client.Shared.Misc;
using BrideNex.Shared;
using BrideNex.Shared.Responses;
using BrideNex.Shared.Responses.Base;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using MudBlazor;

namespace BrideNex.Program.Manager.Client.Pages.PDRP;

public class ProjectAreaOwnershipView : ComponentBase {
    [Inject]
    private IJSRuntime JsRuntime { get; set; } = null!;

    [Inject]
    private ISnackbar Toaster { get; set; } = null!;

    [Inject]
    private IMediator Mediatr { get; set; } = null!;

    [Inject]
    private IRefreshRequestService RefreshPage { get; set; } = null!;

    [Inject]
    private IBlazorDownloadFileService DownloadFileService { get; set; } = null!;

    [Parameter]
    public ProjectDesignReviewPlan ProjectDesignReviewPlan { get; set; } = new();
    [Parameter]
    public Zaldetor.Model.Projects.Project Project { get; set; } = new();
    [Parameter]
    public string PmRole { get; set; } = "";

    /// <summary>
    /// Set in OnParametersSetAsync and read during rendering to choose between the approve button
    /// and the status box.
    /// </summary>
    private bool canApprove;
    
    /// <summary>
    /// Used in two places: by the MudForm for per-field validation and in OnParametersSetAsync for
    /// the whole-model check that gates approval.
    /// </summary>
    private readonly ProjectAreaFormModel.ProjectAreaOwnershipFluentValidator projectAreaValidator = new();
    /// <summary>
    /// Replaced on every parameter set, so the form always reflects the plan that was passed in
    /// most recently.
    /// </summary>
    private ProjectAreaFormModel projectArea = new();

    /// <summary>
    /// Sequence numbers are fixed literals, and each branch of the canApprove condition has its own
    /// numbers so the renderer can tell the two branches apart; keep them unique and stable when
    /// adding content.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        builder.OpenComponent<MudItem>(0);
        builder.AddAttribute(1, "lg", 12);
        builder.AddAttribute(2, "Class", "updatedate-tr-sticky mb-5");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(itemBuilder => {
            itemBuilder.OpenComponent<LastUpdatedTime>(4);
            itemBuilder.AddAttribute(5, "UpdatedAt", ProjectDesignReviewPlan.ProjectArea.OwnershipUpdatedAt);
            itemBuilder.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(6, "\r\n\r\n");

        builder.OpenComponent<PMSectionStatusInfoBox>(7);
        builder.AddAttribute(8, "Status", ProjectDesignReviewPlan.ProjectArea.OwnershipStatus);
        builder.CloseComponent();
        builder.AddMarkupContent(9, "\r\n\r\n");

        builder.OpenComponent<MudForm>(10);
        builder.AddAttribute(11, "Model", projectArea);
        // The cast turns the validator's ValidateValue method group into the delegate type the
        // form's Validation attribute expects.
        builder.AddAttribute(12, "Validation", (Func<object, string, Task<IEnumerable<string>>>)projectAreaValidator.ValidateValue);
        builder.AddAttribute(13, "ChildContent", (RenderFragment)(formBuilder => {
            formBuilder.OpenComponent<ProjectAreaOwnershipForm>(14);
            formBuilder.AddAttribute(15, "ProjectAreaFormModelInput", projectArea);
            // The form is display-only here, so approving is the only action the page offers on
            // this section.
            formBuilder.AddAttribute(16, "IsEditable", false);
            formBuilder.AddAttribute(17, "Status", ProjectDesignReviewPlan.ProjectArea.OwnershipStatus);
            formBuilder.AddAttribute(18, "OnDownloadProjectAreaOwnershipDocument", EventCallback.Factory.Create<string>(this, OnDownloadProjectAreaOwnershipDocument));
            formBuilder.AddAttribute(19, "OnDownloadProjectAreaPermissionDocument", EventCallback.Factory.Create<string>(this, OnDownloadProjectAreaPermissionDocument));
            formBuilder.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(20, "\r\n\r\n");

        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "mt-10");
        // For example, a valid model with status "pending" and role "manager" shows the button,
        // while the same model with status "approved" shows the info box.
        if (canApprove) {
            builder.OpenComponent<LoadingButton>(23);
            builder.AddAttribute(24, "ButtonType", ButtonType.Button);
            builder.AddAttribute(25, "Variant", Variant.Filled);
            builder.AddAttribute(26, "Color", Color.Primary);
            // The callback ignores the string argument and only starts the save.
            builder.AddAttribute(27, "OnClick", EventCallback.Factory.Create<string>(this, async () => await OnSave()));
            builder.AddAttribute(28, "Text", "Save / Approve");
            builder.AddAttribute(29, "LoadingText", "Saving");
            builder.CloseComponent();
        } else {
            builder.OpenComponent<PMApproveSectionStatusInfoBox>(30);
            builder.AddAttribute(31, "Status", ProjectDesignReviewPlan.ProjectArea.OwnershipStatus);
            builder.CloseComponent();
        }
        builder.CloseElement();
    }
    
    protected override async Task OnParametersSetAsync() {
        projectArea = new ProjectAreaFormModel(ProjectDesignReviewPlan.ProjectArea);
        
        var validationResult = await projectAreaValidator.ValidateAsync(projectArea);
        // Plain case-sensitive string comparisons, so "Pending" or "Reviewer" would not match.
        canApprove = validationResult.IsValid 
                     && ProjectDesignReviewPlan.ProjectArea.OwnershipStatus == "pending" 
                     && PmRole != "reviewer";
    }

    private async Task OnSave() {
        // This call comes before the try block, so if the JavaScript call throws, nothing is saved
        // and no snackbar or refresh follows.
        await JsRuntime.InvokeVoidAsync("ScrollToTop");
        // The local plan is changed before the server calls, and this method does not revert it if
        // they fail.
        ProjectDesignReviewPlan.ProjectArea.OwnershipStatus = "approved";
        ProjectDesignReviewPlan.ProjectArea.OwnershipUpdatedAt = DateTime.UtcNow.ToUnixTimestamp();
        try {
            // Each command changes one path inside the plan's projectArea section, and both are
            // started before either is awaited, so they can finish in any order and one can
            // succeed while the other fails.
            var tasks = new List<Task<DataCommandClientResponse<ApiResponseDto>>> {
                 Mediatr.Send(new EditPdrpRequestCommand() {
                    Id = ProjectDesignReviewPlan.Id,
                    PartitionId = ProjectDesignReviewPlan.ProjectPeriodId,
                    Data = new ("string", ProjectDesignReviewPlan.ProjectArea.OwnershipStatus),
                    Section = "projectArea/ownershipStatus"
                }),
                Mediatr.Send(new EditPdrpRequestCommand() {
                    Id = ProjectDesignReviewPlan.Id,
                    PartitionId = ProjectDesignReviewPlan.ProjectPeriodId,
                    Data = new("long", ProjectDesignReviewPlan.ProjectArea.OwnershipUpdatedAt),
                    Section = "projectArea/ownershipUpdatedAt"
                })
            };
            // If either command throws, WhenAll rethrows and control goes to the catch below.
            await Task.WhenAll(tasks);

            // Reading Result does not block here because WhenAll has finished, and if either
            // response reports failure, control is sent to the catch so the success message only
            // appears when both succeed.
            if (tasks.Any(x => x.Result.Data.IsSuccess == false))
            {
                // The user never sees this message, because the catch shows its own generic error.
                throw new Exception("We were unable to process your submission. Please, try later.");
            }
            Toaster.Add("Your updates were saved.", Severity.Success);

        } catch (Exception e) {
            Console.WriteLine(e);
            Toaster.Add("The server was unable to process this request. Please, try later.", Severity.Error);
        }
        // Runs after both success and failure, because it sits outside the try/catch.
        RefreshPage.CallRequestRefresh();
    }

    private async Task OnDownloadProjectAreaOwnershipDocument(string filePath) {
        await DownloadFile(filePath, $"{Project.TitleComponents.Entity} - Project Area Ownership Documents.pdf");
    }

    private async Task OnDownloadProjectAreaPermissionDocument(string filePath) {
        await DownloadFile(filePath, $"{Project.TitleComponents.Entity} - Project Area Usage Permission Documents.pdf");
    }
    
    private async Task DownloadFile(string filePath, string fileName) {
        var response = await Mediatr.Send(new GetFileContentRequestCommand { Path = filePath});
        if (response.Data.IsSuccess) {
            // The 40 MB size limit and the PDF content type are always used, whatever the file at
            // that path is.
            await DownloadFileService.DownloadFile(fileName, response.Data.Content, FileMaxSizes.MB40, "application/pdf");
        } else {
            // A failed response only shows a snackbar; nothing is thrown or logged.
            Toaster.Add("Failed to download file. Please, try again later.", Severity.Error);
        }
    }
}
