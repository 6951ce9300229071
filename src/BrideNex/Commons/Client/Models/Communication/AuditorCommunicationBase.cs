/*
 * Backs the drawer where a reply to a communication or query is written. The reply text lives in
 * formModel, seeded from the communication's draft, and picked files wait in a private list. Each
 * send, draft save and draft cancel goes through Edit, which sends one MediatR command with an
 * action string. On success, Edit clears the files, takes the communication the backend returns,
 * reseeds the form from it and raises AuditorCommunicationChanged.
 */
using System.ComponentModel.DataAnnotations;
using BrideNex.Commons.Client.Commands;
using BrideNex.Commons.Client.Input;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using MudBlazor;
using Zaldetor.Model.CreditClaims.Communication;

namespace BrideNex.Commons.Client.Models.Communication;

/// <summary>
/// Base of the communication and query drawers: the reply, its draft and its attachments.
/// </summary>
public class AuditorCommunicationBase : ComponentBase
{
    [Inject] protected IMediator Mediatr { get; set; }

    [Inject] protected ISnackbar Toaster { get; set; }

    [Parameter] public bool Open { get; set; }

    [Parameter] public EventCallback<bool> OpenChanged { get; set; }

    [Parameter] public AuditorCommunication AuditorCommunication { get; set; } = new();

    /// <summary>
    /// Raised with the stored communication after each change.
    /// </summary>
    [Parameter] public EventCallback<AuditorCommunication> AuditorCommunicationChanged { get; set; }

    protected MessageFormModel formModel = new();
    protected bool isOpenSend = true;
    protected bool isOpenPopoverDelete;
    protected FileUpload fileUpload;
    private List<IBrowserFile> files = new();
    /// <summary>
    /// The communication that formModel was last seeded from; OnParametersSet compares it by
    /// reference.
    /// </summary>
    private AuditorCommunication shown;

    protected override void OnParametersSet()
    {
        // A re-render that passes the same object keeps what was typed; only a different object,
        // such as the one a save returns, reseeds the message from its draft.
        if (!ReferenceEquals(shown, AuditorCommunication))
        {
            shown = AuditorCommunication;
            formModel = new MessageFormModel { Message = AuditorCommunication?.PmDraft.Message };
        }
    }

    protected async Task OnCloseDrawer(bool open)
    {
        Open = open;
        await OpenChanged.InvokeAsync(open);
    }

    protected Task OnCloseDrawerDraft(bool open) => OnCloseDrawer(open);

    protected Task OnSubmit(bool isAuditor) => OnSubmitCommunication(false, isAuditor, false);

    protected Task SaveAsDraft(bool isAuditor) => OnSubmitCommunication(false, isAuditor, true);

    protected Task UpdateDraft(bool isAuditor) => OnSubmitCommunication(true, isAuditor, true);

    /// <summary>
    /// Sends the reply (the draft's, when fromDraft), or keeps it as the draft (asDraft). Either needs a message.
    /// </summary>
    protected async Task OnSubmitCommunication(bool fromDraft, bool isAuditor, bool asDraft)
    {
        if (string.IsNullOrWhiteSpace(formModel.Message))
        {
            Toaster.Add("Please, write a message.", Severity.Error);
            return;
        }

        // asDraft decides first and gives saveDraft whatever fromDraft is; otherwise fromDraft
        // picks sendDraft over send.
        await Edit(asDraft ? "saveDraft" : fromDraft ? "sendDraft" : "send", isAuditor,
            asDraft ? "The draft was saved." : "Your message was sent.");
    }

    protected Task CancelCommunication(bool isAuditor) => Edit("cancelDraft", isAuditor, "The draft was cancelled.");

    protected Task HandleCommunication(AuditorCommunication communication)
    {
        // Setting shown as well stops the next OnParametersSet from reseeding the message while
        // this same object comes back as the parameter.
        AuditorCommunication = shown = communication;
        StateHasChanged();
        return Task.CompletedTask;
    }

    protected void UploadFiles(List<IBrowserFile> list) => files = list;

    protected void FilesRemove(List<IBrowserFile> list) => files = files.Except(list).ToList();

    private async Task Edit(string action, bool isAuditor, string done)
    {
        var response = await Mediatr.Send(new EditAuditorCommunicationRequestCommand
        {
            Id = AuditorCommunication.Id,
            Action = action,
            Message = formModel.Message,
            IsAuditor = isAuditor,
            DraftAttachments = AuditorCommunication.PmDraft.Attachments,
            Files = files,
        });
        // On failure the picked files and the typed message are kept, so the request can be made
        // again.
        if (!response.Data.IsSuccess)
        {
            Toaster.Add($"We were unable to process your request. {response.Data.Message}", Severity.Error);
            return;
        }

        files = new();
        fileUpload?.Clear();
        AuditorCommunication = response.Data.AuditorCommunication;
        // Called directly so that formModel is reseeded from the returned communication's draft
        // when it is a different object than shown.
        OnParametersSet();
        Toaster.Add(done, Severity.Success);
        await AuditorCommunicationChanged.InvokeAsync(AuditorCommunication);
    }
}

public class MessageFormModel
{
    [Required(ErrorMessage = "Please, write a message.")]
    public string Message { get; set; } = string.Empty;
}
