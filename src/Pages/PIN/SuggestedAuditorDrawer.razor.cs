using Zaldetor.Model.Models.Projects.PDRP;
using Zaldetor.Model.Projects;
using BrideNex.Commons.Client.Commands;
using BrideNex.Commons.Client.Forms.Projects.PIN.Model;
using BrideNex.Shared.Responses;
using BrideNex.Shared.Responses.Base;
using MediatR;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using static BrideNex.Commons.Client.Forms.Projects.PIN.Model.SuggestedAuditorFormModel;
using Zaldetor.Model.Users;
using System.Collections.Generic;

namespace BrideNex.Program.Manager.Client.Pages.PIN;

/// <summary>
/// Suggested Auditor Drawer code behind.
/// </summary>
public partial class SuggestedAuditorDrawer
{
    private bool isLoading = false;

    private Project project;

    private MudForm form;


    private List<Auditor> auditors = new List<Auditor>();

    private SuggestedAuditorFormModel suggestedAuditorFormModel = new SuggestedAuditorFormModel();
    private SuggestedAuditorFluentValidator suggestedAuditorFluentValidator = new SuggestedAuditorFluentValidator();


    /// <summary>
    /// Toaster service for showing toaster message.
    /// </summary>
    [Inject] private ISnackbar Toaster { get; set; }

    /// <summary>
    /// Mediator service for sending a command.
    /// </summary>
    [Inject] private IMediator Mediatr { get; set; }

    /// <summary>
    /// Is Open component true or false
    /// </summary>
    [Parameter] public bool Open { get; set; }

    /// <summary>
    /// Open Changed to true or false via EventCallback.
    /// </summary>
    [Parameter] public EventCallback<bool> OpenChanged { get; set; }


    /// <summary>
    /// Called with the form model converted by ToDbEntity once the user confirms and validation
    /// passes; invoked without a null check, so it must be set before the Yes button is used.
    /// </summary>
    [Parameter] public Func<SuggestedAuditor,Task> SuggestedAuditorChanged { get; set; }

    /// <summary>
    /// Submit the form.
    /// </summary>
    private async Task OnSubmit()
    {
        // Validate must run before reading IsValid, because IsValid reflects only the last
        // validation pass.
        await form.Validate();

        if (form.IsValid)
        {
            // The parent callback is awaited before the drawer is closed.
            await SuggestedAuditorChanged.Invoke(suggestedAuditorFormModel.ToDbEntity());

            await OnCloseDrawer(false);
        }
    }

    /// <summary>
    /// The select binds only the name, so the id, email and phone are copied from the first auditor
    /// whose name matches; with duplicate names the first one wins.
    /// </summary>
    private void AuditorSelectChanged(string auditorName)
    {
        suggestedAuditorFormModel.AuditorName = auditorName;
        var selectedAuditor = auditors.FirstOrDefault(x => x.Name == auditorName);
        // A cleared select or an unknown name keeps the previous id, email and phone on the model.
        if (selectedAuditor is not null) {
            suggestedAuditorFormModel.AuditorId = selectedAuditor.Id;
            suggestedAuditorFormModel.AuditorEmail = selectedAuditor.Email;
            suggestedAuditorFormModel.AuditorPhone = selectedAuditor.Phone;
        }

        StateHasChanged();    
    }

    private bool isOpenPopover = false;

    /// <summary>
    /// Prepare all needed data.
    /// </summary>
    public async Task PrepareAsync(SuggestedAuditor suggestedAuditor, Project projectPin)
    {
        isLoading = true;
        StateHasChanged();


        var auditorsResponse = await Mediatr.Send(new GetAuditorsRequestCommand());

        if (auditorsResponse.Data.IsSuccess)
        {
            auditors = auditorsResponse.Data.Users;
        }
        else
        {
            // On failure the earlier auditor list stays; the form model, the project and isLoading
            // are still set below.
            Toaster.Add($"Failed to get auditors. Please try again later.", Severity.Error);
        }

        // The model is rebuilt from the passed auditor, so edits from an earlier opening are
        // discarded.
        suggestedAuditorFormModel = new SuggestedAuditorFormModel(suggestedAuditor);


        project = projectPin;

        isLoading = false;
        StateHasChanged();
    }

    /// <summary>
    /// On close drawer action.
    /// </summary>
    private async Task OnCloseDrawer(bool open)
    {
        Open = open;
        await OpenChanged.InvokeAsync(Open);
    }
}
