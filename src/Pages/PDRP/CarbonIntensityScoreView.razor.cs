/*
 * Loads the current design review plan's carbon intensity scores through a mediator request each
 * time parameters are set. It builds the form model from the plan and the returned scores, then
 * decides from the plan status and the PM role whether the form may be edited.
 */
using BrideNex.Commons.Client.Commands;
using BrideNex.Commons.Client.Forms.Projects.PDRP.Model;
using BrideNex.Commons.Client.Shared.Projects;
using BrideNex.Shared.Responses.Base;
using MediatR;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using static BrideNex.Commons.Client.Forms.Projects.PDRP.Model.CarbonIntensityScoreFormModel;

namespace BrideNex.Program.Manager.Client.Pages.PDRP;

public partial class CarbonIntensityScoreView : BasePDRPChangeRecord
{
    /// <summary>
    /// The PM Role.
    /// </summary>
    [Parameter]
    public string PmRole { get; set; } = string.Empty;

    private MudForm formApplicant = new MudForm();
    private CarbonIntensityScoreFluentValidator carbonIntensityScoreFluentValidator = new CarbonIntensityScoreFluentValidator();
    private CarbonIntensityScoreFormModel carbonIntensityScore = new CarbonIntensityScoreFormModel();

    private bool isEditable = false;

    /// <summary>
    /// On parameters set.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // Get carbon intensity scores
        var response = await Mediatr.Send(new GetCarbonIntensityScoresRequestCommand
        {
            PdrpId = ProjectDesignReviewPlan.Id
        });

        // On failure the earlier model stays, but isEditable is still recomputed below.
        if (response.Data.IsSuccess)
        {
            carbonIntensityScore = new CarbonIntensityScoreFormModel(ProjectDesignReviewPlan, response.Data.CarbonIntensityScores);
        }

        // Exact, case-sensitive matches: status "draft" with role "manager" gives true, while
        // "approved" or "reviewer" gives false.
        isEditable = ProjectDesignReviewPlan.Status != "approved" && PmRole != "reviewer";
    }
}
