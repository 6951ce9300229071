/*
 * Renders an end-anchored temporary drawer that shows one auditor communication, its data and its
 * messages, and, when allowed, a panel for composing a reply with attachments. The whole tree is
 * built in C# through RenderTreeBuilder. BuildRenderTree opens the drawer, RenderForm wraps its
 * content in an EditForm bound to formModel, and RenderFormContent adds the title, data, messages
 * and the optional send panel, whose header and body come from RenderSendTitle and
 * RenderSendMessageContent. The body switches on PmDraft.LastEdited between a new-message mode and
 * a draft mode, with RenderCancelDraftContent supplying the cancel confirmation. The methods share
 * formModel, isOpenSend, isOpenPopoverDelete and the captured fileUpload reference.
 */
using Zaldetor.Model.CreditClaims.Communication;
using BrideNex.Commons.Client.Models.Communication;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Microsoft.JSInterop;
using System;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components.Rendering;
using BrideNex.Commons.Client.Input;
using BrideNex.Commons.Client.Shared.Misc;

namespace BrideNex.Program.Manager.Client.Pages.Communications
{
    public partial class CommunicationView : AuditorCommunicationBase
    {
        /// <summary>
        /// SVG markup passed as the MudIcon Icon value in RenderSendTitle while the send panel is
        /// expanded; it is kept as a constant so each render reuses the same string.
        /// </summary>
        private const string CollapseIcon = "<rect fill=\"none\" height=\"24\" width=\"24\"/><path d=\"M22,3.41l-5.29,5.29L20,12h-8V4l3.29,3.29L20.59,2L22,3.41z M3.41,22l5.29-5.29L12,20v-8H4l3.29,3.29L2,20.59L3.41,22z\"/>";
        /// <summary>
        /// Counterpart markup shown while the send panel is collapsed; RenderSendTitle picks
        /// between the two on isOpenSend.
        /// </summary>
        private const string ExpandIcon = "<rect fill=\"none\" height=\"24\" width=\"24\"/><polygon points=\"21,11 21,3 13,3 16.29,6.29 6.29,16.29 3,13 3,21 11,21 7.71,17.71 17.71,7.71\"/>";

        /// <summary>
        /// Defaults to true, so a parent that never sets it gets the send panel whenever the
        /// communication is open; passing false gives a read-only view that still shows data and
        /// messages.
        /// </summary>
        [Parameter]
        public bool IsEditable { get; set; } = true;

        /// <summary>
        /// Sequence numbers here and in the other builder methods are literal constants, which
        /// Blazor's diffing relies on to match frames between renders; each nested RenderFragment
        /// lambda restarts its own numbering at 0 because it builds a separate fragment.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudDrawer>(0);
            builder.AddAttribute(1, "Style", "background: #FAFAFA;");
            builder.AddAttribute(2, "Width", "650px");
            builder.AddAttribute(3, "Elevation", 1);
            builder.AddAttribute(4, "Anchor", Anchor.End);
            builder.AddAttribute(5, "Variant", DrawerVariant.Temporary);
            builder.AddAttribute(6, "Open", Open);
            // The drawer's open/close toggle is routed to OnCloseDrawer with the new bool, so
            // closing via the overlay goes through the same handler as any other close path.
            builder.AddAttribute(7, "OpenChanged", EventCallback.Factory.Create<bool>(this, e => OnCloseDrawer(e)));
            // The method group is passed as the drawer's child content, so RenderForm runs each
            // time the drawer content renders, not once at construction.
            builder.AddAttribute(8, "ChildContent", (RenderFragment)RenderForm);
            builder.CloseComponent();
        }

        private void RenderForm(RenderTreeBuilder builder)
        {
            builder.OpenComponent<EditForm>(0);
            builder.AddAttribute(1, "Model", formModel);
            // OnValidSubmit only fires after the EditContext validates formModel with no errors;
            // the handler then calls OnSubmit(false) and ignores the EditContext argument.
            builder.AddAttribute(2, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, () => OnSubmit(false)));
            // The EditContext supplied by EditForm is discarded; RenderFormContent reads formModel
            // and the component's own fields directly.
            builder.AddAttribute(3, "ChildContent", (RenderFragment<EditContext>)(context => RenderFormContent));
            builder.CloseComponent();
        }

        private void RenderFormContent(RenderTreeBuilder builder)
        {
            // Must sit inside the EditForm so it attaches to that form's EditContext and applies
            // formModel's data annotations; without it, the For binding on the message field would
            // report no validation messages.
            builder.OpenComponent<DataAnnotationsValidator>(0);
            builder.CloseComponent();

            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "p-4");

            builder.OpenComponent<MudText>(3);
            builder.AddAttribute(4, "Typo", Typo.h6);
            builder.AddAttribute(5, "Class", "mb-8");
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(title =>
            {
                title.OpenElement(0, "b");
                title.AddContent(1, "Communication ");
                // The null-conditional lets the title render while AuditorCommunication has not been
                // supplied yet; the send panel further down stays hidden until it is.
                title.AddContent(2, AuditorCommunication?.ReadableId);
                title.CloseElement();
            }));
            builder.CloseComponent();

            // CommunicationData and CommunicationMessages both receive the same
            // AuditorCommunication instance, even when it is still null.
            builder.OpenComponent<CommunicationData>(7);
            builder.AddAttribute(8, "AuditorCommunication", AuditorCommunication);
            builder.CloseComponent();

            builder.OpenComponent<CommunicationMessages>(9);
            builder.AddAttribute(10, "AuditorCommunication", AuditorCommunication);
            builder.CloseComponent();

            // Closed communications get no send panel, and neither do views opened with IsEditable
            // false, nor a view whose AuditorCommunication is not supplied yet.
            if (AuditorCommunication != null && AuditorCommunication.Status != "closed" && IsEditable)
            {
                builder.OpenComponent<MudExpansionPanel>(11);
                builder.AddAttribute(12, "Class", "pa-4 mt-8 mb-5");
                builder.AddAttribute(13, "HideIcon", true);
                // Expanded and ExpandedChanged form a manual two-way binding on isOpenSend;
                // updating the field is what lets RenderSendTitle swap between the two icon
                // constants on the next render.
                builder.AddAttribute(14, "Expanded", isOpenSend);
                builder.AddAttribute(15, "ExpandedChanged", EventCallback.Factory.Create<bool>(this, value => { isOpenSend = value; }));
                builder.AddAttribute(16, "TitleContent", (RenderFragment)RenderSendTitle);
                builder.AddAttribute(17, "ChildContent", (RenderFragment)(panel =>
                {
                    panel.OpenComponent<MudPaper>(0);
                    panel.AddAttribute(1, "Elevation", 0);
                    panel.AddAttribute(2, "ChildContent", (RenderFragment)RenderSendMessageContent);
                    panel.CloseComponent();
                }));
                builder.CloseComponent();
            }

            builder.CloseElement();
        }

        private void RenderSendTitle(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudItem>(0);
            builder.AddAttribute(1, "lg", 12);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenElement(0, "div");
                item.AddAttribute(1, "class", "d-flex");

                item.OpenComponent<MudText>(2);
                item.AddAttribute(3, "Typo", Typo.h6);
                item.AddAttribute(4, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(0, "<b>Send Message</b>")));
                item.CloseComponent();

                item.OpenComponent<MudIcon>(5);
                // Example: clicking the header sets isOpenSend to true through ExpandedChanged, so
                // the following render shows CollapseIcon; clicking again sets it to false and
                // ExpandIcon returns.
                item.AddAttribute(6, "Icon", isOpenSend ? CollapseIcon : ExpandIcon);
                item.AddAttribute(7, "class", "ml-auto");
                item.CloseComponent();

                item.CloseElement();
            }));
            builder.CloseComponent();
        }

        private void RenderSendMessageContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "margin: 8px");

            builder.OpenComponent<MudText>(2);
            builder.AddAttribute(3, "Typo", Typo.body1);
            builder.AddAttribute(4, "Style", "min-width: 130px;");
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Message")));
            builder.CloseComponent();

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "style", "margin-left: 8px; width: 100%; display: inline-grid;");
            builder.OpenComponent<MudTextField<string>>(8);
            builder.AddAttribute(9, "Lines", 3);
            builder.AddAttribute(10, "Class", "textarea-text-color texarea-resize");
            builder.AddAttribute(11, "Placeholder", "Message");
            // The For expression tells the field which model property to look up for validation
            // messages, so errors from DataAnnotationsValidator on formModel.Message appear under
            // this text area.
            builder.AddAttribute(12, "For", (Expression<Func<string>>)(() => formModel.Message));
            builder.AddAttribute(13, "Required", true);
            // Value and ValueChanged write every edit straight into formModel.Message, so the
            // submit and draft handlers read the current text from the model rather than from the
            // control.
            builder.AddAttribute(14, "Value", formModel.Message);
            builder.AddAttribute(15, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { formModel.Message = value; }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();

            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "style", "margin: 8px");
            builder.OpenComponent<FileUpload>(18);
            builder.AddAttribute(19, "Required", true);
            builder.AddAttribute(20, "RequiredError", "For the files, please upload files that does not exceed 10MB.");
            builder.AddAttribute(21, "Text", "Upload attachments (PDF, ZIP, DOC, DOCX, CSV, XLS, XLSX, PNG)");
            builder.AddAttribute(22, "SubText", "not exceeding 10MB.");
            // Wrapping the handlers in Action<List<IBrowserFile>> selects the synchronous factory
            // overload; FilesRemove runs on removals and UploadFiles on additions, each receiving
            // the changed file list.
            builder.AddAttribute(23, "OnFilesRemoveChanged", EventCallback.Factory.Create<List<IBrowserFile>>(this, new Action<List<IBrowserFile>>(FilesRemove)));
            builder.AddAttribute(24, "OnFilesChanged", EventCallback.Factory.Create<List<IBrowserFile>>(this, new Action<List<IBrowserFile>>(UploadFiles)));
            // The captured reference is assigned only after this fragment renders, so fileUpload
            // stays unset until the send panel has been expanded and drawn at least once.
            builder.AddComponentReferenceCapture(25, component => { fileUpload = (FileUpload)component; });
            builder.CloseComponent();
            builder.CloseElement();

            // A non-zero PmDraft.LastEdited selects draft mode, which adds the draft preview here
            // and switches the buttons below; this whole method runs only inside the panel that
            // already requires AuditorCommunication to be non-null.
            if (AuditorCommunication?.PmDraft.LastEdited != 0)
            {
                builder.OpenComponent<CommunicationDraftMessage>(26);
                builder.AddAttribute(27, "AuditorCommunication", AuditorCommunication);
                // Draft changes reported by the child are awaited through HandleCommunication, so
                // this view learns about edits made inside CommunicationDraftMessage.
                builder.AddAttribute(28, "CommunicationChanged", (Func<AuditorCommunication, Task>)(async e => await HandleCommunication(e)));
                builder.AddAttribute(29, "ShowAdditional", false);
                builder.AddAttribute(30, "IsAuditor", false);
                builder.CloseComponent();
            }

            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "d-flex justify-space-between ml-2 mt-5 w-100");

            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "d-flex flex-row");
            builder.AddAttribute(35, "style", "gap: 12px;");

            // Draft mode sends through OnSubmitCommunication(true, false, false) and offers
            // CANCEL; the else branch sends a new message through OnSubmit(false). The two
            // branches use distinct sequence ranges (36–49 and 50–57) so the diff treats them as
            // different content when the mode flips.
            if (AuditorCommunication?.PmDraft.LastEdited != 0)
            {
                builder.OpenComponent<LoadingButton>(36);
                // ButtonType.Button keeps the click from submitting the EditForm; the send action
                // runs only through OnClickFunc.
                builder.AddAttribute(37, "ButtonType", ButtonType.Button);
                builder.AddAttribute(38, "OnClickFunc", (Func<Task>)(async () => await OnSubmitCommunication(true, false, false)));
                builder.AddAttribute(39, "Class", "mr-2");
                builder.AddAttribute(40, "Variant", Variant.Filled);
                builder.AddAttribute(41, "Color", Color.Success);
                builder.AddAttribute(42, "Text", "SEND");
                builder.AddAttribute(43, "LoadingText", "SENDING");
                builder.CloseComponent();

                builder.OpenComponent<MudButton>(44);
                builder.AddAttribute(45, "ButtonType", ButtonType.Button);
                builder.AddAttribute(46, "Variant", Variant.Filled);
                builder.AddAttribute(47, "Color", Color.Error);
                builder.AddAttribute(48, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                {
                    // Toggling rather than setting true lets the same CANCEL button both open and
                    // close the confirmation popover.
                    isOpenPopoverDelete = !isOpenPopoverDelete;
                    StateHasChanged();
                }));
                builder.AddAttribute(49, "ChildContent", (RenderFragment)RenderCancelDraftContent);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<LoadingButton>(50);
                builder.AddAttribute(51, "ButtonType", ButtonType.Button);
                builder.AddAttribute(52, "OnClickFunc", (Func<Task>)(async () => await OnSubmit(false)));
                builder.AddAttribute(53, "Class", "mr-2");
                builder.AddAttribute(54, "Variant", Variant.Filled);
                builder.AddAttribute(55, "Color", Color.Success);
                builder.AddAttribute(56, "Text", "SEND");
                builder.AddAttribute(57, "LoadingText", "SENDING");
                builder.CloseComponent();
            }

            builder.CloseElement();

            // Draft-free communications get SAVE AS DRAFT, and those with a saved draft get UPDATE
            // DRAFT. Both pass false to their handler and use separate sequence ranges (58–65 and
            // 66–73).
            if (AuditorCommunication?.PmDraft.LastEdited == 0)
            {
                builder.OpenComponent<LoadingButton>(58);
                builder.AddAttribute(59, "ButtonType", ButtonType.Button);
                // The parameterless lambda uses the factory overload that ignores the
                // EventCallback's string argument, so SaveAsDraft(false) runs whatever value
                // LoadingButton passes.
                builder.AddAttribute(60, "OnClick", EventCallback.Factory.Create<string>(this, () => SaveAsDraft(false)));
                builder.AddAttribute(61, "Class", "mr-2");
                builder.AddAttribute(62, "Variant", Variant.Outlined);
                builder.AddAttribute(63, "Color", Color.Success);
                builder.AddAttribute(64, "Text", "SAVE AS DRAFT");
                builder.AddAttribute(65, "LoadingText", "SAVING");
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<LoadingButton>(66);
                builder.AddAttribute(67, "ButtonType", ButtonType.Button);
                builder.AddAttribute(68, "OnClick", EventCallback.Factory.Create<string>(this, () => UpdateDraft(false)));
                builder.AddAttribute(69, "Class", "mr-2");
                builder.AddAttribute(70, "Variant", Variant.Outlined);
                builder.AddAttribute(71, "Color", Color.Success);
                builder.AddAttribute(72, "Text", "UPDATE DRAFT");
                builder.AddAttribute(73, "LoadingText", "UPDATING");
                builder.CloseComponent();
            }

            builder.CloseElement();
        }

        private void RenderCancelDraftContent(RenderTreeBuilder builder)
        {
            builder.AddContent(0, "CANCEL");

            // The popover is placed inside the CANCEL button's child content, so it is anchored to
            // that button; FlipAlways lets it flip to the opposite side when there is not enough
            // room.
            builder.OpenComponent<MudPopover>(1);
            builder.AddAttribute(2, "Open", isOpenPopoverDelete);
            builder.AddAttribute(3, "OverflowBehavior", OverflowBehavior.FlipAlways);
            builder.AddAttribute(4, "AnchorOrigin", Origin.TopLeft);
            builder.AddAttribute(5, "TransformOrigin", Origin.TopLeft);
            builder.AddAttribute(6, "Paper", false);
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(popover =>
            {
                popover.OpenComponent<MudPaper>(0);
                popover.AddAttribute(1, "Outlined", true);
                popover.AddAttribute(2, "Class", "px-4 py-8");
                popover.AddAttribute(3, "ChildContent", (RenderFragment)(paper =>
                {
                    paper.OpenComponent<MudText>(0);
                    paper.AddAttribute(1, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(0, "<b>Are you sure you want to cancel this draft communication?</b>")));
                    paper.CloseComponent();

                    paper.OpenElement(2, "div");
                    paper.AddAttribute(3, "class", "d-flex flex-row justify-content-center mt-4");
                    paper.AddAttribute(4, "style", "gap: 10px;");

                    paper.OpenComponent<LoadingButton>(5);
                    // Order matters. The draft is cancelled first, then the popover closes and the
                    // view re-renders, and only then is the drawer closed through
                    // OnCloseDrawerDraft(false). If CancelCommunication throws, the later steps do
                    // not run and both the popover and the drawer stay open.
                    paper.AddAttribute(6, "OnClickFunc", (Func<Task>)(async () =>
                    {
                        await CancelCommunication(false);
                        isOpenPopoverDelete = !isOpenPopoverDelete;
                        StateHasChanged();
                        await OnCloseDrawerDraft(false);
                    }));
                    paper.AddAttribute(7, "Variant", Variant.Filled);
                    paper.AddAttribute(8, "Color", Color.Success);
                    paper.AddAttribute(9, "Text", "Yes");
                    paper.AddAttribute(10, "LoadingText", "canceling...");
                    paper.CloseComponent();

                    paper.OpenComponent<MudButton>(11);
                    // No explicit StateHasChanged is needed here because an EventCallback created
                    // with this as receiver re-renders the component after the handler returns;
                    // the toggle closes the popover that CANCEL opened.
                    paper.AddAttribute(12, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, _ => { isOpenPopoverDelete = !isOpenPopoverDelete; }));
                    paper.AddAttribute(13, "Variant", Variant.Filled);
                    paper.AddAttribute(14, "Color", Color.Error);
                    paper.AddAttribute(15, "ChildContent", (RenderFragment)(text => text.AddContent(0, "No")));
                    paper.CloseComponent();

                    paper.CloseElement();
                }));
                popover.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
