/*
 * Renders the project manager section of a design review plan as a read-only party-information
 * form, with its last update time and status, and lets a project manager approve it or download
 * the stored government ID. OnParametersSetAsync builds the form model from the section and
 * decides whether the approve button shows; here an empty project manager entry may also be
 * approved. Approval writes the approved status and a timestamp onto the shared plan object, sends
 * the section through MediatR as an edit command, reports the result in a toast and requests a
 * page refresh. The download asks MediatR for the file content at the model's stored path and
 * hands it to the browser download service as a PDF.
 */
using BlazorDownloadFile;
using Zaldetor.CosmosDB.Extensions;
using Zaldetor.Model.Projects.PDRP;
using BrideNex.Commons.Client.Commands;
using BrideNex.Commons.Client.Forms.Projects.InfoBoxes;
using BrideNex.Commons.Client.Forms.Projects.PIN;
using BrideNex.Commons.Client.Forms.Projects.PIN.Constants;
using BrideNex.Commons.Client.Forms.Projects.PIN.Model;
using BrideNex.Commons.Client.Input;
using BrideNex.Commons.Client.Services;
using BrideNex.Commons.Client.Shared.Misc;
using BrideNex.Shared;
using BrideNex.Shared.Responses.Base;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using MudBlazor;

namespace BrideNex.Program.Manager.Client.Pages.PDRP;

/// <summary>
/// Project Manager views
/// </summary>
public class ProjectManagerView : ComponentBase
{
    /// <summary>
    /// Used only by OnDownloadGovernmentalId to push the fetched bytes to the browser.
    /// </summary>
    [Inject] private IBlazorDownloadFileService DownloadFileService { get; set; }

    [Inject] private IJSRuntime JsRuntime { get; set; }

    [Inject] private ISnackbar Toaster { get; set; }

    [Inject] private IMediator Mediatr { get; set; }

    [Inject] private IRefreshRequestService RefreshPage { get; set; }

    /// <summary>
    /// Client PDRP entity
    /// </summary>
    [Parameter] public ProjectDesignReviewPlan ProjectDesignReviewPlan { get; set; } = new();

    /// <summary>
    /// Project
    /// </summary>
    [Parameter] public Zaldetor.Model.Projects.Project Project { get; set; } = new();

    /// <summary>
    /// pm role
    /// </summary>
    [Parameter] public string PmRole { get; set; } = string.Empty;

    private ProjectPartyInformationFormModel.ProjectPartyInformationFluentValidator projectPartyInformationFluentValidator = new();
    private ProjectPartyInformationFormModel projectManager = new();
    /// <summary>
    /// Set in OnParametersSetAsync and read in BuildRenderTree to choose between the approve button
    /// and the status info box.
    /// </summary>
    private bool canApprove;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudItem>(0);
        builder.AddAttribute(1, "lg", 12);
        builder.AddAttribute(2, "Class", "updatedate-tr-sticky mb-5");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(itemContent =>
        {
            itemContent.OpenComponent<LastUpdatedTime>(4);
            itemContent.AddAttribute(5, "UpdatedAt", ProjectDesignReviewPlan.ProjectManager.UpdatedAt);
            itemContent.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<PMSectionStatusInfoBox>(6);
        builder.AddAttribute(7, "Status", ProjectDesignReviewPlan.ProjectManager.Status);
        builder.CloseComponent();

        builder.OpenComponent<MudForm>(8);
        builder.AddAttribute(9, "Model", projectManager);
        builder.AddAttribute(10, "Validation", (Func<object, string, Task<IEnumerable<string>>>)projectPartyInformationFluentValidator.ValidateValue);
        builder.AddAttribute(11, "ChildContent", (RenderFragment)(formContent =>
        {
            formContent.OpenComponent<ProjectPartyInformationForm>(12);
            formContent.AddAttribute(13, "ProjectPartyInformationInput", projectManager);
            formContent.AddAttribute(14, "Label", ProjectPartyLabel.ProjectManager);
            formContent.AddAttribute(15, "CanBeEmptyText", "No Project Manager (or same as Project Owner/Project Proponent)");
            // CanBeEmpty lets the form accept no project manager at all, shown with the text
            // above; OnParametersSetAsync matches this by letting an empty model be approved.
            formContent.AddAttribute(16, "CanBeEmpty", true);
            formContent.AddAttribute(17, "Status", ProjectDesignReviewPlan.ProjectManager.Status);
            // The form raises this callback to start the download; the handler reads the ID path
            // from projectManager, the same model passed above.
            formContent.AddAttribute(18, "OnDownloadGovernmentalId", EventCallback.Factory.Create(this, async () => await OnDownloadGovernmentalId()));
            formContent.AddAttribute(19, "IsEditable", false);
            formContent.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "mt-10");
        if (canApprove)
        {
            builder.OpenComponent<LoadingButton>(22);
            builder.AddAttribute(23, "ButtonType", ButtonType.Button);
            builder.AddAttribute(24, "Variant", Variant.Filled);
            builder.AddAttribute(25, "Color", Color.Primary);
            builder.AddAttribute(26, "OnClick", EventCallback.Factory.Create<string>(this, async () => await OnApprove()));
            builder.AddAttribute(27, "Text", "Approve");
            builder.AddAttribute(28, "LoadingText", "Approving");
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<PMApproveSectionStatusInfoBox>(29);
            builder.AddAttribute(30, "Status", ProjectDesignReviewPlan.ProjectManager.Status);
            builder.CloseComponent();
        }
        builder.CloseElement();
    }

    protected override async Task OnParametersSetAsync()
    {
        projectManager = new ProjectPartyInformationFormModel(ProjectDesignReviewPlan.ProjectManager);

        var projectManagerValidation = await projectPartyInformationFluentValidator.ValidateAsync(projectManager);

        // Example: an empty entry that fails validation, with status "pending" and PmRole other
        // than "reviewer", still gives true through the Empty check; any status other than
        // "pending", or the "reviewer" role, gives false.
        canApprove = (projectManagerValidation.IsValid || projectManager.Empty)
                     && ProjectDesignReviewPlan.ProjectManager.Status == "pending"
                     && PmRole != "reviewer";
    }

    private async Task OnApprove()
    {
        await JsRuntime.InvokeVoidAsync("ScrollToTop");

        // Status and timestamp are set on the plan object itself before the request, so the
        // section sent below carries them and the components rendered from that object read the
        // same values.
        ProjectDesignReviewPlan.ProjectManager.Status = "approved";
        ProjectDesignReviewPlan.ProjectManager.UpdatedAt = DateTime.UtcNow.ToUnixTimestamp();

        try
        {
            // Data pairs the key "ProjectPartyInformation" with the section object, and Section
            // names "projectManager"; the plan's Id and ProjectPeriodId supply the document id and
            // partition id.
            var response = await Mediatr.Send(new EditPdrpRequestCommand
            {
                Id = ProjectDesignReviewPlan.Id,
                PartitionId = ProjectDesignReviewPlan.ProjectPeriodId,
                Data = new KeyValuePair<string, dynamic>("ProjectPartyInformation", ProjectDesignReviewPlan.ProjectManager),
                Section = "projectManager"
            });

            // A non-success response is turned into an exception so it goes through the same catch
            // as a thrown failure, which logs it and shows the error toast.
            if (!response.Data.IsSuccess)
            {
                throw new Exception("The server was unable to process this request. Please, try later.");
            }

            Toaster.Add("The section was approved.", Severity.Success);

        }
        catch (Exception ex)
        {
            Console.WriteLine(ex);

            Toaster.Add("The server was unable to process this request. Please, try later.", Severity.Error);
        }

        // The refresh is requested after both success and failure.
        RefreshPage.CallRequestRefresh();
    }

    private async Task OnDownloadGovernmentalId()
    {
        // The path comes from the form model built in OnParametersSetAsync, so it reflects the
        // section as last passed in.
        var downloadResponse = await Mediatr.Send(new GetFileContentRequestCommand
        {
            Path = projectManager.GovernmentIdPath
        });

        if (downloadResponse.Data.IsSuccess)
        {
            // The file name is built from the project's entity title, so an entity "Plant 4" gives
            // "Plant 4 - Program Manager Id.pdf"; the size is capped by FileMaxSizes.MB40, and the
            // content type is fixed to PDF.
            await DownloadFileService.DownloadFile(
                $"{Project.TitleComponents.Entity} - Program Manager Id.pdf",
                downloadResponse.Data.Content,
                FileMaxSizes.MB40,
                "application/pdf");
        }
        else
        {
            // On a non-success response only the error toast is shown, and nothing is downloaded.
            Toaster.Add("Failed to download file. Please, try again later.", Severity.Error);
        }
    }
}
