/*
 * Renders a temporary drawer anchored to the right that shows one auditor communication: its
 * readable id, its query data and its message thread. While the communication is open and
 * IsEditable is true, it also shows a collapsible panel for replying. The panel binds a three-line
 * message field to formModel.Message and hosts a file upload whose callbacks go to FilesRemove and
 * UploadFiles. It picks its buttons by whether AuditorCommunication.PmDraft.LastEdited is zero:
 * zero offers SEND via OnSubmit and SAVE AS DRAFT; nonzero adds the saved draft, SEND via
 * OnSubmitCommunication, a confirmed CANCEL and UPDATE DRAFT. All the state fields and handlers it
 * uses are inherited from AuditorCommunicationBase, and the TypeInference helper builds the typed
 * text field.
 */
using BrideNex.Commons.Client.Models.Communication;
using Microsoft.AspNetCore.Components;
using Zaldetor.Model.CreditClaims.Communication;

namespace BrideNex.Program.Manager.Client.Pages.Communications
{

/// <summary>
/// Adds only the IsEditable parameter and the render tree; the drawer's open state, the form model
/// and every action come from AuditorCommunicationBase, so changes to sending, drafting or
/// cancelling behaviour belong there.
/// </summary>
public class QueryView : AuditorCommunicationBase
{
    /// <summary>
    /// Defaults to true, so a host that omits it gets the reply panel whenever the status is not
    /// "closed"; passing false gives a read-only view that still shows the heading, query data and
    /// message thread.
    /// </summary>
    [Parameter]
    public bool IsEditable { get; set; } = true;

    /// <summary>
    /// Each numeric argument is a sequence number that Blazor's diff uses to match frames between
    /// renders; they must stay constant per call site and rise in source order, so an edit that
    /// inserts a frame needs a new unused number rather than reuse of an existing one.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // The Temporary variant overlays the page rather than shifting it; the drawer is 650px
        // wide, anchored at End and lightly elevated.
        __builder.OpenComponent<global::MudBlazor.MudDrawer>(0);
        __builder.AddAttribute(1, "Style", "background: #FAFAFA;");
        __builder.AddAttribute(2, "Width", "650px");
        __builder.AddAttribute(3, "Elevation", 1);
        __builder.AddAttribute(4, "Anchor", global::MudBlazor.Anchor.End);
        __builder.AddAttribute(5, "Variant", global::MudBlazor.DrawerVariant.Temporary);
        // Open is passed one way; the drawer never writes it back itself, and every open/close
        // request it raises goes through OnCloseDrawer with the requested value.
        __builder.AddAttribute(6, "Open", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(Open));
        __builder.AddAttribute(7, "OpenChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<bool>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, (e) => OnCloseDrawer(e))));
        __builder.AddAttribute(8, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            // The form wraps the whole body so the validator below checks formModel when the form
            // is submitted.
            __builder2.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.EditForm>(9);
            __builder2.AddAttribute(10, "Model", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<object>(formModel));
            // Only a submit that passes validation reaches OnSubmit(false). Every action button
            // inside the panel is declared ButtonType.Button, so clicking one does not submit the
            // form; those buttons call their handlers directly, and this callback runs only if
            // something submits the form natively.
            __builder2.AddAttribute(11, "OnValidSubmit", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Forms.EditContext>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Forms.EditContext>(this, async (context) => { await OnSubmit(false); })));
            __builder2.AddAttribute(12, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment<Microsoft.AspNetCore.Components.Forms.EditContext>)((context) => (__builder3) => {
                // Enables data-annotation validation of formModel for this EditForm; without it
                // OnValidSubmit would fire with no annotation checks applied.
                __builder3.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.DataAnnotationsValidator>(13);
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(14, "\r\n        ");
                __builder3.OpenElement(15, "div");
                __builder3.AddAttribute(16, "class", "p-4");
                __builder3.OpenComponent<global::MudBlazor.MudText>(17);
                __builder3.AddAttribute(18, "Typo", global::MudBlazor.Typo.h6);
                __builder3.AddAttribute(19, "Class", "mb-8");
                __builder3.AddAttribute(20, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                    __builder4.OpenElement(21, "b");
                    __builder4.AddContent(22, "Query ");
                    // The null-conditional lets the heading render before AuditorCommunication is
                    // set; the text then reads just "Query " with no id.
                    __builder4.AddContent(23, AuditorCommunication?.ReadableId);
                    __builder4.CloseElement();
                }
                ));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(24, "\r\n\r\n            ");
                // QueryData and the CommunicationMessages below both receive the same
                // AuditorCommunication; they render regardless of status or IsEditable, even while
                // it is still null.
                __builder3.OpenComponent<global::BrideNex.Commons.Client.Models.Communication.QueryData>(25);
                __builder3.AddAttribute(26, "AuditorCommunication", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Zaldetor.Model.CreditClaims.Communication.AuditorCommunication>(AuditorCommunication));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(27, "\r\n\r\n            ");
                __builder3.OpenComponent<global::BrideNex.Commons.Client.Models.Communication.CommunicationMessages>(28);
                __builder3.AddAttribute(29, "AuditorCommunication", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Zaldetor.Model.CreditClaims.Communication.AuditorCommunication>(AuditorCommunication));
                __builder3.CloseComponent();
                // The reply panel appears only when the status is anything other than the exact
                // lowercase string "closed" and the host allows editing. Before AuditorCommunication is
                // supplied there is nothing to reply to, so the panel stays hidden.
                if (AuditorCommunication != null && AuditorCommunication.Status != "closed" && IsEditable)
                {
                // HideIcon is true because the title content supplies its own icon, which swaps
                // with isOpenSend.
                __builder3.OpenComponent<global::MudBlazor.MudExpansionPanel>(30);
                __builder3.AddAttribute(31, "Class", "pa-4 mt-8 mb-5");
                __builder3.AddAttribute(32, "HideIcon", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                __builder3.AddAttribute(33, "Expanded", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(isOpenSend));
                // Two-way binding: when the user toggles the panel, isOpenSend is updated and the
                // component re-renders, which also switches the title icon.
                __builder3.AddAttribute(34, "ExpandedChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<bool>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => isOpenSend = __value, isOpenSend))));
                __builder3.AddAttribute(35, "TitleContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                    __builder4.OpenComponent<global::MudBlazor.MudItem>(36);
                    __builder4.AddAttribute(37, "lg", 12);
                    __builder4.AddAttribute(38, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                        __builder5.OpenElement(39, "div");
                        __builder5.AddAttribute(40, "class", "d-flex");
                        __builder5.OpenComponent<global::MudBlazor.MudText>(41);
                        __builder5.AddAttribute(42, "Typo", global::MudBlazor.Typo.h6);
                        __builder5.AddAttribute(43, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                            __builder6.AddMarkupContent(44, "<b>Send Message</b>");
                        }
                        ));
                        __builder5.CloseComponent();
                        __builder5.AddMarkupContent(45, "\r\n                                ");
                        __builder5.OpenComponent<global::MudBlazor.MudIcon>(46);
                        // Chooses one of two inline SVG fragments by isOpenSend, so the icon
                        // follows the panel's expanded state; the strings go to MudIcon as they
                        // are.
                        __builder5.AddAttribute(47, "Icon", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(
                                                 isOpenSend
                                                ? @"<rect fill=""none"" height=""24"" width=""24""/><path d=""M22,3.41l-5.29,5.29L20,12h-8V4l3.29,3.29L20.59,2L22,3.41z M3.41,22l5.29-5.29L12,20v-8H4l3.29,3.29L2,20.59L3.41,22z""/>"
                                                : @"<rect fill=""none"" height=""24"" width=""24""/><polygon points=""21,11 21,3 13,3 16.29,6.29 6.29,16.29 3,13 3,21 11,21 7.71,17.71 17.71,7.71""/>"
                        ));
                        __builder5.AddAttribute(48, "class", "ml-auto");
                        __builder5.CloseComponent();
                        __builder5.CloseElement();
                    }
                    ));
                    __builder4.CloseComponent();
                }
                ));
                // The panel body holds the message field, attachments, an optional saved draft and
                // the action row; it exists only while the reply condition holds.
                __builder3.AddAttribute(49, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                    __builder4.OpenComponent<global::MudBlazor.MudPaper>(50);
                    __builder4.AddAttribute(51, "Elevation", 0);
                    __builder4.AddAttribute(52, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                        __builder5.OpenElement(53, "div");
                        __builder5.AddAttribute(54, "style", "margin: 8px");
                        __builder5.OpenComponent<global::MudBlazor.MudText>(55);
                        __builder5.AddAttribute(56, "Typo", global::MudBlazor.Typo.body1);
                        __builder5.AddAttribute(57, "Style", "min-width: 130px;");
                        __builder5.AddAttribute(58, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                            __builder6.AddContent(59, "Message");
                        }
                        ));
                        __builder5.CloseComponent();
                        __builder5.AddMarkupContent(60, "\r\n                                ");
                        __builder5.OpenElement(61, "div");
                        __builder5.AddAttribute(62, "style", "margin-left: 8px; width: 100%; display: inline-grid;");
                        // Builds a three-line MudTextField through TypeInference so its type
                        // follows formModel.Message. The For expression ties validation messages
                        // to that property, Required is true, and each edit writes straight back
                        // to formModel.Message.
                        global::__Blazor.BrideNex.Program.Manager.Client.Pages.Communications.QueryView.TypeInference.CreateMudTextField_0(__builder5, 63, 64, 3, 65, "textarea-text-color texarea-resize", 66, "Message", 67, () => formModel.Message, 68, true, 69, formModel.Message, 70, global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => formModel.Message = __value, formModel.Message)));
                        __builder5.CloseElement();
                        __builder5.CloseElement();
                        __builder5.AddMarkupContent(71, "\r\n\r\n                            ");
                        __builder5.OpenElement(72, "div");
                        __builder5.AddAttribute(73, "style", "margin: 8px");
                        // Only the labels and the required flag are set here; nothing on this page
                        // checks file types or sizes itself.
                        __builder5.OpenComponent<global::BrideNex.Commons.Client.Input.FileUpload>(74);
                        __builder5.AddAttribute(75, "Required", true);
                        __builder5.AddAttribute(76, "RequiredError", "For the files, please upload files that does not exceed 10MB.");
                        __builder5.AddAttribute(77, "Text", "Upload attachments (PDF, ZIP, DOC, DOCX, CSV, XLS, XLSX, PNG)");
                        __builder5.AddAttribute(78, "SubText", "not exceeding 10MB.");
                        // Removals and additions arrive as lists of IBrowserFile and go to
                        // FilesRemove and UploadFiles respectively; what is kept between them is
                        // up to those inherited handlers.
                        __builder5.AddAttribute(79, "OnFilesRemoveChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::System.Collections.Generic.List<global::Microsoft.AspNetCore.Components.Forms.IBrowserFile>>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::System.Collections.Generic.List<global::Microsoft.AspNetCore.Components.Forms.IBrowserFile>>(this, FilesRemove)));
                        __builder5.AddAttribute(80, "OnFilesChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::System.Collections.Generic.List<global::Microsoft.AspNetCore.Components.Forms.IBrowserFile>>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::System.Collections.Generic.List<global::Microsoft.AspNetCore.Components.Forms.IBrowserFile>>(this, UploadFiles)));
                        // Stores the rendered FileUpload instance in fileUpload so inherited code
                        // can call into it; it stays unset until the panel has rendered at least
                        // once.
                        __builder5.AddComponentReferenceCapture(81, (__value) => {
                            fileUpload = (global::BrideNex.Commons.Client.Input.FileUpload)__value;
                        }
                        );
                        __builder5.CloseComponent();
                        __builder5.CloseElement();
                        // A nonzero PmDraft.LastEdited switches the panel into draft mode. The
                        // panel only renders when AuditorCommunication is non-null, so the ?.
                        // never short-circuits here. The same test guards the button row, and its
                        // complement (== 0) picks the draft button, so all three checks must
                        // change together.
                        if (AuditorCommunication?.PmDraft.LastEdited != 0)
                        {
                        __builder5.OpenComponent<global::BrideNex.Commons.Client.Models.Communication.CommunicationDraftMessage>(82);
                        __builder5.AddAttribute(83, "AuditorCommunication", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Zaldetor.Model.CreditClaims.Communication.AuditorCommunication>(AuditorCommunication));
                        // Passed as a plain Func rather than an EventCallback, so invoking it does
                        // not by itself re-render this component; HandleCommunication receives the
                        // communication the draft component hands back.
                        __builder5.AddAttribute(84, "CommunicationChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Func<global::Zaldetor.Model.CreditClaims.Communication.AuditorCommunication, global::System.Threading.Tasks.Task>>((e) => HandleCommunication(e)
                        ));
                        // Marks the viewer as not the auditor and suppresses the component's
                        // additional content; what those flags change is decided inside
                        // CommunicationDraftMessage.
                        __builder5.AddAttribute(85, "ShowAdditional", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
                        __builder5.AddAttribute(86, "IsAuditor", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
                        __builder5.CloseComponent();
                        }
                        __builder5.OpenElement(87, "div");
                        __builder5.AddAttribute(88, "class", "d-flex justify-space-between ml-2 mt-5 w-100");
                        __builder5.OpenElement(89, "div");
                        __builder5.AddAttribute(90, "class", "d-flex flex-row");
                        __builder5.AddAttribute(91, "style", "gap: 12px;");
                        // In draft mode, SEND goes through OnSubmitCommunication(true, false,
                        // false) and CANCEL is offered beside it; otherwise a single SEND calls
                        // OnSubmit(false), the same call the form's valid submit makes.
                        if (AuditorCommunication?.PmDraft.LastEdited != 0)
                        {
                        __builder5.OpenComponent<global::BrideNex.Commons.Client.Shared.Misc.LoadingButton>(92);
                        __builder5.AddAttribute(93, "ButtonType", global::MudBlazor.ButtonType.Button);
                        __builder5.AddAttribute(94, "OnClickFunc", (global::System.Func<global::System.Threading.Tasks.Task>)(async () => {
                        await OnSubmitCommunication(true, false, false);
                        }
                        ));
                        __builder5.AddAttribute(95, "Class", "mr-2");
                        __builder5.AddAttribute(96, "Variant", global::MudBlazor.Variant.Filled);
                        __builder5.AddAttribute(97, "Color", global::MudBlazor.Color.Success);
                        __builder5.AddAttribute(98, "Text", "SEND");
                        __builder5.AddAttribute(99, "LoadingText", "SENDING");
                        __builder5.CloseComponent();
                        __builder5.AddMarkupContent(100, "\r\n                                        ");
                        // CANCEL only opens the confirmation popover; nothing is discarded until
                        // Yes is chosen inside it.
                        __builder5.OpenComponent<global::MudBlazor.MudButton>(101);
                        __builder5.AddAttribute(102, "ButtonType", global::MudBlazor.ButtonType.Button);
                        __builder5.AddAttribute(103, "Variant", global::MudBlazor.Variant.Filled);
                        __builder5.AddAttribute(104, "Color", global::MudBlazor.Color.Error);
                        // Toggles rather than sets, so a second click on CANCEL closes a popover
                        // that is already open.
                        __builder5.AddAttribute(105, "OnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, (async () => {
                        isOpenPopoverDelete = !isOpenPopoverDelete;
                        StateHasChanged();
                    }
                        ))));
                        __builder5.AddAttribute(106, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                            __builder6.AddMarkupContent(107, "\r\n                                            CANCEL\r\n                                            ");
                            // The popover is a child of the CANCEL button, opens from its top-left
                            // corner and flips when it would overflow; Paper is false because the
                            // outlined MudPaper inside draws the box.
                            __builder6.OpenComponent<global::MudBlazor.MudPopover>(108);
                            __builder6.AddAttribute(109, "Open", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(isOpenPopoverDelete));
                            __builder6.AddAttribute(110, "OverflowBehavior", global::MudBlazor.OverflowBehavior.FlipAlways);
                            __builder6.AddAttribute(111, "AnchorOrigin", global::MudBlazor.Origin.TopLeft);
                            __builder6.AddAttribute(112, "TransformOrigin", global::MudBlazor.Origin.TopLeft);
                            __builder6.AddAttribute(113, "Paper", false);
                            __builder6.AddAttribute(114, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder7) => {
                                __builder7.OpenComponent<global::MudBlazor.MudPaper>(115);
                                __builder7.AddAttribute(116, "Outlined", true);
                                __builder7.AddAttribute(117, "Class", "px-4 py-8");
                                __builder7.AddAttribute(118, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder8) => {
                                    __builder8.OpenComponent<global::MudBlazor.MudText>(119);
                                    __builder8.AddAttribute(120, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder9) => {
                                        __builder9.AddMarkupContent(121, "<b>Are you sure you want to cancel this draft query?</b>");
                                    }
                                    ));
                                    __builder8.CloseComponent();
                                    __builder8.AddMarkupContent(122, "\r\n                                                    ");
                                    __builder8.OpenElement(123, "div");
                                    __builder8.AddAttribute(124, "class", "d-flex flex-row justify-content-center mt-4");
                                    __builder8.AddAttribute(125, "style", "gap: 10px;");
                                    __builder8.OpenComponent<global::BrideNex.Commons.Client.Shared.Misc.LoadingButton>(126);
                                    // Order matters: the draft is cancelled first, then the
                                    // popover is closed and re-rendered, then the drawer closes
                                    // via OnCloseDrawerDraft(false). If CancelCommunication
                                    // throws, the later steps do not run, and both the popover and
                                    // the drawer stay open.
                                    __builder8.AddAttribute(127, "OnClickFunc", (global::System.Func<global::System.Threading.Tasks.Task>)(async () => {
                                    await CancelCommunication(false);
                                  isOpenPopoverDelete = !isOpenPopoverDelete;
                                  StateHasChanged();
                                  await OnCloseDrawerDraft(false);
                                }
                                ));
                                __builder8.AddAttribute(128, "Variant", global::MudBlazor.Variant.Filled);
                                __builder8.AddAttribute(129, "Color", global::MudBlazor.Color.Success);
                                __builder8.AddAttribute(130, "Text", "Yes");
                                __builder8.AddAttribute(131, "LoadingText", "Canceling...");
                                __builder8.CloseComponent();
                                __builder8.AddMarkupContent(132, "\r\n                                                        ");
                                __builder8.OpenComponent<global::MudBlazor.MudButton>(133);
                                // No just flips the flag back; the EventCallback re-renders
                                // afterwards, which closes the popover without touching the draft.
                                __builder8.AddAttribute(134, "OnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new global::System.Action<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>((_) => {
                                    isOpenPopoverDelete = !isOpenPopoverDelete;
                                }))));
                                __builder8.AddAttribute(135, "Variant", global::MudBlazor.Variant.Filled);
                                __builder8.AddAttribute(136, "Color", global::MudBlazor.Color.Error);
                                __builder8.AddAttribute(137, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder9) => {
                                    __builder9.AddContent(138, "No");
                                }
                                ));
                                __builder8.CloseComponent();
                                __builder8.CloseElement();
                            }
                            ));
                            __builder7.CloseComponent();
                        }
                        ));
                        __builder6.CloseComponent();
                    }
                    ));
                    __builder5.CloseComponent();
                            }
                            else
                            {
                    // SEND outside draft mode calls OnSubmit(false) directly, so EditForm
                    // validation through OnValidSubmit is not part of this path.
                    __builder5.OpenComponent<global::BrideNex.Commons.Client.Shared.Misc.LoadingButton>(139);
                    __builder5.AddAttribute(140, "ButtonType", global::MudBlazor.ButtonType.Button);
                    __builder5.AddAttribute(141, "OnClickFunc", (global::System.Func<global::System.Threading.Tasks.Task>)(async () => {
                    await OnSubmit(false);
                    }
                    ));
                    __builder5.AddAttribute(142, "Class", "mr-2");
                    __builder5.AddAttribute(143, "Variant", global::MudBlazor.Variant.Filled);
                    __builder5.AddAttribute(144, "Color", global::MudBlazor.Color.Success);
                    __builder5.AddAttribute(145, "Text", "SEND");
                    __builder5.AddAttribute(146, "LoadingText", "SENDING");
                    __builder5.CloseComponent();
                            }
                        __builder5.CloseElement();
                        // For a non-null communication this is the exact complement of the draft
                        // test. Example: LastEdited 0 shows SEND via OnSubmit plus SAVE AS DRAFT;
                        // LastEdited 5 shows the draft message, SEND via OnSubmitCommunication,
                        // CANCEL and UPDATE DRAFT.
                        if (AuditorCommunication?.PmDraft.LastEdited == 0)
                        {
                        __builder5.OpenComponent<global::BrideNex.Commons.Client.Shared.Misc.LoadingButton>(147);
                        __builder5.AddAttribute(148, "ButtonType", global::MudBlazor.ButtonType.Button);
                        // These two buttons use LoadingButton's OnClick EventCallback<string>
                        // instead of OnClickFunc; the handler ignores the string argument and
                        // awaits SaveAsDraft(false).
                        __builder5.AddAttribute(149, "OnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<string>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, async () => {
                        await SaveAsDraft(false);
                        }
                        )));
                        __builder5.AddAttribute(150, "Class", "mr-2");
                        __builder5.AddAttribute(151, "Variant", global::MudBlazor.Variant.Outlined);
                        __builder5.AddAttribute(152, "Color", global::MudBlazor.Color.Success);
                        __builder5.AddAttribute(153, "Text", "SAVE AS DRAFT");
                        __builder5.AddAttribute(154, "LoadingText", "SAVING");
                        __builder5.CloseComponent();
                        }
                        else
                        {
                        // Same shape as SAVE AS DRAFT but awaits UpdateDraft(false), used when the
                        // communication already carries a draft.
                        __builder5.OpenComponent<global::BrideNex.Commons.Client.Shared.Misc.LoadingButton>(155);
                        __builder5.AddAttribute(156, "ButtonType", global::MudBlazor.ButtonType.Button);
                        __builder5.AddAttribute(157, "OnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<string>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, async () => {
                        await UpdateDraft(false);
                        }
                        )));
                        __builder5.AddAttribute(158, "Class", "mr-2");
                        __builder5.AddAttribute(159, "Variant", global::MudBlazor.Variant.Outlined);
                        __builder5.AddAttribute(160, "Color", global::MudBlazor.Color.Success);
                        __builder5.AddAttribute(161, "Text", "UPDATE DRAFT");
                        __builder5.AddAttribute(162, "LoadingText", "UPDATING");
                        __builder5.CloseComponent();
                        }
                        __builder5.CloseElement();
                    }
                    ));
                    __builder4.CloseComponent();
                }
                ));
                __builder3.CloseComponent();
                }
                __builder3.CloseElement();
            }
            ));
            __builder2.CloseComponent();
        }
        ));
        __builder.CloseComponent();
    }
}
}
namespace __Blazor.BrideNex.Program.Manager.Client.Pages.Communications.QueryView
{
    /// <summary>
    /// This wraps MudTextField creation so that T is inferred from the bound value.
    /// </summary>
    internal static class TypeInference
    {
        /// <summary>
        /// seq numbers the component itself, and every attribute arrives as a sequence-number and
        /// value pair, so the caller keeps control of numbering. __arg3, __arg5 and __arg6 must all
        /// agree on T, while Lines, Class, Placeholder and Required have fixed types.
        /// </summary>
        public static void CreateMudTextField_0<T>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.Int32 __arg0, int __seq1, global::System.String __arg1, int __seq2, global::System.String __arg2, int __seq3, global::System.Linq.Expressions.Expression<global::System.Func<T>> __arg3, int __seq4, global::System.Boolean __arg4, int __seq5, T __arg5, int __seq6, global::Microsoft.AspNetCore.Components.EventCallback<T> __arg6)
        {
        // Attributes are added as Lines, Class, Placeholder, For, Required, Value, ValueChanged,
        // matching the rising numbers 64 to 70 passed from the view; Value and ValueChanged
        // together form the two-way binding.
        __builder.OpenComponent<global::MudBlazor.MudTextField<T>>(seq);
        __builder.AddAttribute(__seq0, "Lines", __arg0);
        __builder.AddAttribute(__seq1, "Class", __arg1);
        __builder.AddAttribute(__seq2, "Placeholder", __arg2);
        __builder.AddAttribute(__seq3, "For", __arg3);
        __builder.AddAttribute(__seq4, "Required", __arg4);
        __builder.AddAttribute(__seq5, "Value", __arg5);
        __builder.AddAttribute(__seq6, "ValueChanged", __arg6);
        __builder.CloseComponent();
        }
    }
}
