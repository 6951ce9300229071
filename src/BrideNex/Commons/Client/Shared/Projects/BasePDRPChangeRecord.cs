using BrideNex.Commons.Client.Commands;
using MediatR;
using Microsoft.AspNetCore.Components;
using Zaldetor.CosmosDB.Extensions;
using Zaldetor.Model.Projects;
using Zaldetor.Model.Projects.PDRP;

namespace BrideNex.Commons.Client.Shared.Projects;

/// <summary>
/// Base of the PDRP's section pages: the plan and project the layout hands on, and the record of what a save changed.
/// </summary>
public partial class BasePDRPChangeRecord : ComponentBase
{
    [Parameter]
    public ProjectDesignReviewPlan ProjectDesignReviewPlan { get; set; } = new();

    [Parameter]
    public Project Project { get; set; } = new();

    [Inject]
    protected IMediator Mediatr { get; set; }

    /// <summary>
    /// Stores what a save changed in a section of the plan; nothing when nothing changed.
    /// </summary>
    protected async void CreatePDRPChangeRecord(List<PDRPChangedProperty> properties, string section, bool changedByProgramManager = true)
    {
        if (properties == null || properties.Count == 0)
        {
            return;
        }

        await Mediatr.Send(new CreatePDRPChangeRecordRequestCommand
        {
            ChangeRecord = new PDRPChangeRecord
            {
                PdrpId = ProjectDesignReviewPlan.Id,
                ProjectPeriodId = ProjectDesignReviewPlan.ProjectPeriodId,
                Section = section,
                ChangedByProgramManager = changedByProgramManager,
                MinorVersion = ProjectDesignReviewPlan.MinorVersion,
                CreatedAt = DateTime.UtcNow.ToUnixTimestamp(),
                Properties = properties,
            },
        });
    }
}
