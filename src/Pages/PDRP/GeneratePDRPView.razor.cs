/*
 * Renders a note and a Generate button that produce a draft PDRP PDF for the current plan and hand
 * it to the browser as a download. A click first asks MediatR for the project by id and owner, and
 * stops with an error toast if that fails. It then requests the plan's files with IsDraft set and
 * the app's base URI as host. On success the first returned file is downloaded under a name built
 * from the Project parameter's title; otherwise an error toast is shown.
 */
using Zaldetor.Model.Projects;
using BrideNex.Commons.Client.Commands;
using BrideNex.Commons.Client.Shared.Misc;
using BrideNex.Shared.Responses;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Zaldetor.Model.Projects.PDRP;
using MediatR;
using BlazorDownloadFile;

namespace BrideNex.Program.Manager.Client.Pages.PDRP;

public class GeneratePDRPView : ComponentBase
{
    [Inject]
    private ISnackbar Toaster { get; set; }

    [Inject]
    private IMediator Mediatr { get; set; }

    [Inject]
    private NavigationManager NavigationManager { get; set; }

    [Inject]
    private IBlazorDownloadFileService DownloadFileService { get; set; }

    [Parameter]
    public ProjectDesignReviewPlan ProjectDesignReviewPlan { get; set; } = new ProjectDesignReviewPlan();

    [Parameter]
    public Project Project { get; set; } = new Project();

    [Parameter]
    public string PmRole { get; set; } = string.Empty;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<h3>Generate PDRP</h3>\r\n\r\n");

        builder.OpenComponent<MudGrid>(1);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(gridBuilder =>
        {
            gridBuilder.OpenComponent<MudItem>(3);
            gridBuilder.AddAttribute(4, "md", 12);
            gridBuilder.AddAttribute(5, "lg", 12);
            gridBuilder.AddAttribute(6, "ChildContent", (RenderFragment)(itemBuilder =>
            {
                itemBuilder.OpenComponent<MudText>(7);
                itemBuilder.AddAttribute(8, "Typo", Typo.body1);
                itemBuilder.AddAttribute(9, "ChildContent", (RenderFragment)(textBuilder =>
                {
                    textBuilder.AddMarkupContent(10,
                        "\r\n            Clicking \"Generate\" button will generate the PDRP PDF based on the currently available data. regardless if it was approved or not.\r\n        ");
                }));
                itemBuilder.CloseComponent();
            }));
            gridBuilder.CloseComponent();

            gridBuilder.AddMarkupContent(11, "\r\n    ");

            gridBuilder.OpenComponent<MudItem>(12);
            gridBuilder.AddAttribute(13, "Class", "mt-8 d-flex justify-center");
            gridBuilder.AddAttribute(14, "md", 12);
            gridBuilder.AddAttribute(15, "lg", 12);
            gridBuilder.AddAttribute(16, "ChildContent", (RenderFragment)(itemBuilder =>
            {
                itemBuilder.OpenComponent<LoadingButton>(17);
                // GeneratePDRP takes no argument, so the EventCallback<string> factory wraps it
                // and ignores any value the button passes.
                itemBuilder.AddAttribute(18, "OnClick", EventCallback.Factory.Create<string>(this, GeneratePDRP));
                itemBuilder.AddAttribute(19, "ButtonType", ButtonType.Button);
                itemBuilder.AddAttribute(20, "Variant", Variant.Filled);
                itemBuilder.AddAttribute(21, "Color", Color.Primary);
                itemBuilder.AddAttribute(22, "Text", "Generate");
                itemBuilder.AddAttribute(23, "LoadingText", "Generating");
                itemBuilder.CloseComponent();
            }));
            gridBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }
    
    private async Task GeneratePDRP()
    {
        // The project lookup acts as a gate: only its success flag is checked before generation
        // starts.
        var result = await Mediatr.Send(new GetProjectRequestCommand
        {
            ProjectId = ProjectDesignReviewPlan.ProjectId,
            ProjectOwnerId = ProjectDesignReviewPlan.ProjectOwnerId,
        });

        // Returning here means no PDF request is sent.
        if (!result.Data.IsSuccess)
        {
            Toaster.Add("Failed to get Project. Please, try again later.", Severity.Error);
            return;
        }

        // IsDraft is always true, which matches the on-screen note that the PDF uses current data
        // whether approved or not.
        var filesResult = await
            Mediatr.Send(
                new PdrpPlanRequestCommand
                {
                    Id = ProjectDesignReviewPlan.Id,
                    ProjectPeriodId = ProjectDesignReviewPlan.ProjectPeriodId,
                    HostUrl = NavigationManager.BaseUri,
                    IsDraft = true
                });

        // Only the first returned file is downloaded, as application/pdf; a title of "Bridge A"
        // gives "Project Design and Review Plan Bridge A.pdf".
        if (filesResult.Data.IsSuccess)
            await DownloadFileService.DownloadFile($"Project Design and Review Plan {Project.Title}.pdf",
                filesResult.Data.Files.First(), "application/pdf");
        else
        {
            Toaster.Add("Failed to generate PDRP plan. Please, try again later.", Severity.Error);
        }
    }
}
