/*
 * Shows a project interest note's MRV contract and drives its approval. The render tree is built
 * in code: a MudForm bound to a contract form model, and a drawer for picking a suggested auditor.
 * The form model is rebuilt from the note every time parameters are set. The approve button opens
 * and prepares the drawer, the chosen auditor comes back through OnAuditorSelected, and OnApprove
 * then sends MediatR requests to create project areas, write the approved note, and create a
 * project period and a Project Design and Review Plan. Each success is recorded in an undo list
 * that the final catch replays when a later step fails.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using BlazorDownloadFile;
using Zaldetor.CosmosDB.Extensions;
using Zaldetor.Model.Models.Projects.PDRP;
using Zaldetor.Model.ProjectPeriods;
using Zaldetor.Model.Projects;
using Zaldetor.Model.Projects.PDRP;
using Zaldetor.Model.Projects.PIN;
using Zaldetor.Model.Users;
using BrideNex.Commons.Client.BrowserTime;
using BrideNex.Commons.Client.Commands;
using BrideNex.Commons.Client.Forms.Projects.PDRP.Model;
using BrideNex.Commons.Client.Forms.Projects.PIN.Model;
using BrideNex.Commons.Client.Input;
using BrideNex.Commons.Client.Services;
using BrideNex.Commons.Client.Shared.Misc;
using BrideNex.Commons.Client.Validation;
using BrideNex.Shared;
using BrideNex.Shared.Constants;
using BrideNex.Shared.Model;
using BrideNex.Shared.Responses;
using BrideNex.Shared.Responses.Base;
using FluentValidation;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using MudBlazor;
using Severity = MudBlazor.Severity;

namespace BrideNex.Program.Manager.Client.Pages.PIN
{
    /// <summary>
    /// Derives from ComponentBase and writes its markup by hand in BuildRenderTree, so every
    /// sequence number below is a fixed source position that Blazor's diff relies on; keep them
    /// literal constants.
    /// </summary>
    public class MRVContractView : ComponentBase
    {
        /// <summary>
        /// If no ancestor cascades a ProgramManager, the property keeps this empty instance.
        /// </summary>
        [CascadingParameter]
        public ProgramManager UserProfile { get; set; } = new ProgramManager();


    [Inject]
        private NavigationManager NavigationManager { get; set; }

        [Inject]
        private IJSRuntime JsRuntime { get; set; }

        /// <summary>
        /// Every success and failure in this component is reported through snackbar messages; error
        /// details also go to the console.
        /// </summary>
        [Inject]
        private ISnackbar Toaster { get; set; }

        /// <summary>
        /// Used only by the two download handlers, to send fetched bytes to the browser as a file.
        /// </summary>
        [Inject]
        private IBlazorDownloadFileService DownloadFileService { get; set; }

        /// <summary>
        /// Every server read and write in this component is sent through this mediator as a request
        /// command.
        /// </summary>
        [Inject]
        private IMediator Mediatr { get; set; }

        /// <summary>
        /// Asked for a refresh at the end of each approval attempt whose form validated, whether it
        /// succeeded or was reverted.
        /// </summary>
        [Inject]
        private IRefreshRequestService RefreshPage { get; set; }

        /// <summary>
        /// Compared with "coManager" in OnParametersSet; that role never gets the approve button.
        /// </summary>
        [Parameter]
        public string PmRole { get; set; } = string.Empty;

        /// <summary>
        /// Its title names downloaded files, it is handed to the auditor drawer, and its id, title,
        /// owner and address are copied into the period's project summary on approval.
        /// </summary>
        [Parameter]
        public Project Project { get; set; } = new Project();

        /// <summary>
        /// Source of the contract form model, and the object that the upload and approval handlers
        /// change in place before sending its sections to the server.
        /// </summary>
        [Parameter]
        public ProjectInterestNote ProjectInterestNote { get; set; } = new ProjectInterestNote();
        
        /// <summary>
        /// Set by the component reference capture in BuildRenderTree, so it is null until the first
        /// render; the approve button calls PrepareAsync on it.
        /// </summary>
        private SuggestedAuditorDrawer SuggestedAuditorDrawer;

        /// <summary>
        /// The initializer is replaced by the rendered form's instance through reference capture;
        /// OnApprove validates through this field, so it must point at the rendered form.
        /// </summary>
        private MudForm formApplicant = new MudForm();
        /// <summary>
        /// Its ValidateValue is handed to the form as the per-field Validation function.
        /// </summary>
        private MrvContractFormModel.MrvContractValidator mrvContractValidator = new MrvContractFormModel.MrvContractValidator();
        /// <summary>
        /// Handed to the drawer when it opens, replaced by the drawer's pick in OnAuditorSelected,
        /// and stored on the new plan.
        /// </summary>
        private SuggestedAuditor suggestedAuditor = new SuggestedAuditor();
        /// <summary>
        /// Used to clear a rejected file selection after validation fails.
        /// </summary>
        private FileUpload fileUpload = new FileUpload();

        /// <summary>
        /// Form model and view state; OnParametersSet replaces it from the note's MrvContract each
        /// time parameters are set.
        /// </summary>
        private MrvContractFormModel projectContract = new MrvContractFormModel();

        /// <summary>
        /// Maps each note file path to its copy made for the plan, as returned by the copy command;
        /// GetFilePath reads it and the approval revert deletes its values.
        /// </summary>
        private Dictionary<string, string> filePaths = new Dictionary<string, string>();


        /// <summary>
        /// Two-way bound to the drawer's Open parameter.
        /// </summary>
        private bool suggestedAuditorDrawerOpen = false;
        
        /// <summary>
        /// True when the note's status is "approved", recomputed with every parameter set.
        /// </summary>
        private bool finalized = false;

        /// <summary>
        /// Gates rendering of the approve button; computed in OnParametersSet.
        /// </summary>
        private bool canApprove = false;

        /// <summary>
        /// SVG path markup passed as the Icon of both download buttons.
        /// </summary>
        private const string DownloadIcon = "<g><path d=\"M0,0h24v24H0V0z\" fill=\"none\"/></g><g><path d=\"M18,2h-8L4,8v12c0,1.1,0.9,2,2,2h12c1.1,0,2-0.9,2-2V4C20,2.9,19.1,2,18,2z M12,17l-4-4h3V9.02L13,9v4h3L12,17z\"/></g>";

        /// <summary>
        /// Builds the form around a grid filled by BuildContractGrid, with the auditor drawer
        /// rendered after it. Sequence numbers 0 to 9 are fixed per source position and must stay
        /// constants, not values computed in loops.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudForm>(0);
            builder.AddAttribute(1, "Model", projectContract);
            // A method group has no type of its own, so the cast is what lets ValidateValue be
            // passed to AddAttribute's object parameter.
            builder.AddAttribute(2, "Validation", (Func<object, string, Task<IEnumerable<string>>>)mrvContractValidator.ValidateValue);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(form =>
            {
                form.OpenComponent<MudGrid>(0);
                form.AddAttribute(1, "ChildContent", (RenderFragment)BuildContractGrid);
                form.CloseComponent();
            }));
            // Runs after render and overwrites the placeholder MudForm from the field initializer.
            builder.AddComponentReferenceCapture(4, component => formApplicant = (MudForm)component);
            builder.CloseComponent();

            builder.OpenComponent<SuggestedAuditorDrawer>(5);
            // The drawer reports the chosen auditor through this delegate, which leads into
            // OnAuditorSelected and then OnApprove.
            builder.AddAttribute(6, "SuggestedAuditorChanged", new Func<SuggestedAuditor, Task>(OnAuditorSelected));
            builder.AddAttribute(7, "Open", suggestedAuditorDrawerOpen);
            // Keeps suggestedAuditorDrawerOpen in step when the drawer changes its own open state;
            // creating the callback with this as receiver makes this component re-render after it
            // runs.
            builder.AddAttribute(8, "OpenChanged", EventCallback.Factory.Create<bool>(this, value => suggestedAuditorDrawerOpen = value));
            builder.AddComponentReferenceCapture(9, component => SuggestedAuditorDrawer = (SuggestedAuditorDrawer)component);
            builder.CloseComponent();
        }

        /// <summary>
        /// Lays out grid items from top to bottom: the PIN section, the notices address, the
        /// optional signed contract and the optional approve button. Each AddItem opens a region,
        /// so the grid-level numbers only need to be unique here, and the helpers restart at 0
        /// inside.
        /// </summary>
        private void BuildContractGrid(RenderTreeBuilder grid)
        {
            AddItem(grid, 0, item => AddHeading(item, 0, "<b>Project Interest Note</b>"));

            // An empty PIN path means there is nothing to download; the same check disables the
            // download button and shows "Not signed yet".
            if (string.IsNullOrEmpty(projectContract.PinFilePath))
                AddAlertItem(grid, 1, "Please, wait until the Project Owner downloads, reviews, and signs the Project Interest Note.");

            // Shown only while the signed contract status is exactly "pending"; any other value,
            // including null, hides it.
            if (projectContract.SignedContractStatus == "pending")
                AddAlertItem(grid, 2, "Please, approve the project. The Project Design and Review Plan will be made available for this project. This project will be listed in the Registry.");

            AddItem(grid, 3, item => AddLabel(item, 0, "Signed Project Interest Note"));

            AddItem(grid, 4, item =>
            {
                item.OpenComponent<LoadingButton>(0);
                item.AddAttribute(1, "IsDisabled", string.IsNullOrEmpty(projectContract.PinFilePath));
                item.AddAttribute(2, "ShowIcon", true);
                item.AddAttribute(3, "Icon", DownloadIcon);
                item.AddAttribute(4, "ButtonType", ButtonType.Button);
                item.AddAttribute(5, "Variant", Variant.Filled);
                item.AddAttribute(6, "Color", Color.Primary);
                // OnClickFunc takes the Task-returning method directly, unlike the signed-contract
                // button below, which uses an OnClick callback.
                item.AddAttribute(7, "OnClickFunc", new Func<Task>(OnDownloadLatestPin));
                item.AddAttribute(8, "Text", "Download Latest Signed Project Interest Note");
                item.AddAttribute(9, "LoadingText", "Downloading Latest Signed Project Interest Note");
                item.CloseComponent();

                // Shows either the last upload time or the "Not signed yet" note; the two branches
                // use distinct sequence numbers, 10 to 13 and 14 to 17.
                if (!string.IsNullOrEmpty(projectContract.PinFilePath))
                {
                    item.OpenComponent<MudText>(10);
                    item.AddAttribute(11, "Typo", Typo.subtitle2);
                    item.AddAttribute(12, "Class", "font-italic");
                    item.AddAttribute(13, "ChildContent", (RenderFragment)(text =>
                    {
                        text.AddContent(0, "Last Updated At: ");
                        text.OpenComponent<ToLocal>(1);
                        // PinUploadedAt is stored as a Unix timestamp by the upload handler and is
                        // converted back to a DateTime for the ToLocal component.
                        text.AddAttribute(2, "DateTime", projectContract.PinUploadedAt.ToLocalDateTime());
                        text.CloseComponent();
                    }));
                    item.CloseComponent();
                }
                else
                {
                    item.OpenComponent<MudText>(14);
                    item.AddAttribute(15, "Typo", Typo.subtitle2);
                    item.AddAttribute(16, "Class", "font-italic");
                    item.AddAttribute(17, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Not signed yet")));
                    item.CloseComponent();
                }
            });

            // Added straight to the grid rather than through AddItem, so it takes grid-level
            // numbers 5 and 6, which items 7 and later avoid.
            grid.OpenComponent<MudDivider>(5);
            grid.AddAttribute(6, "Class", "mt-4 mb-4");
            grid.CloseComponent();

            AddItem(grid, 7, item => AddHeading(item, 0, "<b>Address of Notices</b>"));

            // Only the email field gets an extra CSS class; the other notice fields are added
            // without one.
            AddNoticesField(grid, 8, "Email", projectContract.NoticesEmail, value => projectContract.NoticesEmail = value, "lowercase-email-input");
            AddNoticesField(grid, 9, "Line 1", projectContract.NoticesAddressLine1, value => projectContract.NoticesAddressLine1 = value);
            AddNoticesField(grid, 10, "Line 2", projectContract.NoticesAddressLine2, value => projectContract.NoticesAddressLine2 = value);
            AddNoticesField(grid, 11, "City", projectContract.NoticesCity, value => projectContract.NoticesCity = value);
            AddNoticesField(grid, 12, "State/Province", projectContract.NoticesState, value => projectContract.NoticesState = value);

            // Country uses the shared Country input in read-only mode, fed by name, instead of a
            // text field.
            AddItem(grid, 13, item =>
            {
                AddLabel(item, 0, "Country");
                item.OpenComponent<BrideNex.Commons.Client.Input.Country>(1);
                item.AddAttribute(2, "CountryName", projectContract.NoticesCountry);
                item.AddAttribute(3, "ReadOnly", true);
                item.CloseComponent();
            });

            AddNoticesField(grid, 14, "Postal Code", projectContract.NoticesPostalCode, value => projectContract.NoticesPostalCode = value);

            // The signed-contract download and its divider appear only once a signed contract path
            // exists.
            if (!string.IsNullOrEmpty(projectContract.SignedContractFilePath))
            {
                AddItem(grid, 15, item =>
                {
                    AddHeading(item, 0, "<b>Signed Contract</b>", "mb-1 mt-4");
                    item.OpenComponent<LoadingButton>(1);
                    item.AddAttribute(2, "ShowIcon", true);
                    item.AddAttribute(3, "Icon", DownloadIcon);
                    item.AddAttribute(4, "ButtonType", ButtonType.Button);
                    item.AddAttribute(5, "Variant", Variant.Filled);
                    item.AddAttribute(6, "Color", Color.Primary);
                    // Wrapped as an EventCallback with this as receiver, so the component
                    // re-renders after the download handler completes.
                    item.AddAttribute(7, "OnClick", EventCallback.Factory.Create<string>(this, OnDownloadSignedContract));
                    item.AddAttribute(8, "Text", "Download Signed Contract");
                    item.AddAttribute(9, "LoadingText", "Download Signed Contract");
                    item.CloseComponent();
                });

                AddItem(grid, 16, item =>
                {
                    item.OpenComponent<MudDivider>(0);
                    item.AddAttribute(1, "Class", "mt-4 mb-4");
                    item.CloseComponent();
                });
            }

            // canApprove changes only in OnParametersSet, so the button appears or disappears only
            // when parameters are set again.
            if (canApprove)
            {
                AddItem(grid, 17, item =>
                {
                    item.OpenComponent<LoadingButton>(0);
                    item.AddAttribute(1, "ButtonType", ButtonType.Button);
                    item.AddAttribute(2, "Variant", Variant.Filled);
                    item.AddAttribute(3, "Color", Color.Primary);
                    item.AddAttribute(4, "OnClick", EventCallback.Factory.Create<string>(this, async () =>
                    {
                        // Toggles the drawer's open flag, then prepares the drawer with the
                        // current auditor and project; approval itself waits until the drawer
                        // reports a choice.
                        suggestedAuditorDrawerOpen = !suggestedAuditorDrawerOpen;
                        await SuggestedAuditorDrawer.PrepareAsync(suggestedAuditor, Project);
                    }));
                    item.AddAttribute(5, "Text", "Approve this PIN");
                    item.AddAttribute(6, "LoadingText", "Approving PIN..");
                    item.CloseComponent();
                });
            }
        }

        /// <summary>
        /// Wraps content in a full-width MudItem (lg 12). The region gives the content its own
        /// sequence space, so callers can start at 0 without clashing with siblings.
        /// </summary>
        private static void AddItem(RenderTreeBuilder builder, int sequence, RenderFragment content)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudItem>(0);
            builder.AddAttribute(1, "lg", 12);
            builder.AddAttribute(2, "ChildContent", content);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// The markup is inserted as raw HTML, which is what makes the &lt;b&gt; tags in the
        /// headings render as bold. Class is set only when a value is passed.
        /// </summary>
        private static void AddHeading(RenderTreeBuilder builder, int sequence, string markup, string cssClass = null)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudText>(0);
            builder.AddAttribute(1, "Typo", Typo.h5);
            if (cssClass != null)
                builder.AddAttribute(2, "Class", cssClass);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(0, markup)));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// The label is added as text, so any markup in it is shown literally rather than rendered.
        /// </summary>
        private static void AddLabel(RenderTreeBuilder builder, int sequence, string label)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudText>(0);
            builder.AddAttribute(1, "Typo", Typo.body1);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, label)));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Every alert uses Error severity and the same custom class; only the message differs.
        /// </summary>
        private static void AddAlertItem(RenderTreeBuilder builder, int sequence, string message)
        {
            AddItem(builder, sequence, item =>
            {
                item.OpenComponent<MudAlert>(0);
                item.AddAttribute(1, "Class", "mud-alert-custom-text");
                item.AddAttribute(2, "Severity", Severity.Error);
                item.AddAttribute(3, "ChildContent", (RenderFragment)(alert =>
                {
                    alert.OpenComponent<MudText>(0);
                    alert.AddAttribute(1, "Class", "mb-1");
                    alert.AddAttribute(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, message)));
                    alert.CloseComponent();
                }));
                item.CloseComponent();
            });
        }

        /// <summary>
        /// An instance method, unlike the other helpers, because EventCallback.Factory.Create needs
        /// this as the receiver. The field is read-only; ValueChanged still routes any change to
        /// the given setter on projectContract.
        /// </summary>
        private void AddNoticesField(RenderTreeBuilder builder, int sequence, string label, string value, Action<string> valueChanged, string cssClass = null)
        {
            AddItem(builder, sequence, item =>
            {
                AddLabel(item, 0, label);
                item.OpenComponent<MudTextField<string>>(1);
                if (cssClass != null)
                    item.AddAttribute(2, "Class", cssClass);
                item.AddAttribute(3, "Variant", Variant.Text);
                item.AddAttribute(4, "ReadOnly", true);
                item.AddAttribute(5, "Value", value);
                item.AddAttribute(6, "ValueChanged", EventCallback.Factory.Create<string>(this, valueChanged));
                item.CloseComponent();
            });
        }

        /// <summary>
        /// Runs on every parameter set, so projectContract is rebuilt from the note each time and
        /// any unsaved changes in it are replaced. Example: when ValidateAllUploaded returns true,
        /// MrvContract.Status is "pending" and PmRole is "manager", canApprove is true; with PmRole
        /// "coManager" or status "approved" it is false.
        /// </summary>
        protected override void OnParametersSet()
        {
            projectContract = new MrvContractFormModel(ProjectInterestNote.MrvContract);
            finalized = ProjectInterestNote.Status == "approved";
            canApprove = projectContract.ValidateAllUploaded() && ProjectInterestNote.MrvContract.Status == "pending" && PmRole != "coManager";
        }

        /// <summary>
        /// Takes files[0] after FileValidator accepts the list, which is called with a count of 1,
        /// the PDF MIME type and 10 (10MB in the message). An empty list clears PinFile. When
        /// validation throws, PinFile keeps its previous value and the selection is cleared.
        /// </summary>
        private void OnInputFileChangedPin(List<IBrowserFile> files)
        {
            try
            {
                if (files.Count() > 0)
                {
                    FileValidator.Validate(files, 1, new[] { "application/pdf" }, 10);
                    projectContract.PinFile = files[0];
                }
                else {
                    projectContract.PinFile = null;
                }
            }
            catch (Exception e)
            {
                Toaster.Add("Please, upload the generated Project Interest Note PDF. The Project Interest Note PDF should not exceed 10MB.", Severity.Normal);
                fileUpload.Clear(files);
                return;
            }
        }

        /// <summary>
        /// Same flow as the PIN handler, applied to ContractFile.
        /// </summary>
        private void OnInputFileChangedContract(List<IBrowserFile> files)
        {
            try
            {
                if (files.Count() > 0)
                {
                    FileValidator.Validate(files, 1, new[] { "application/pdf" }, 10);
                    projectContract.ContractFile = files[0];
                }
                else {
                    projectContract.ContractFile = null;
                }
            }
            catch (Exception e)
            {
                Toaster.Add("For the contract file, please upload a single .pdf file that does not exceed 10MB.", Severity.Normal);
                fileUpload.Clear(files);
                return;
            }
        }

        /// <summary>
        /// Uploads the PIN file if one was chosen, then writes three sections of the note's
        /// mrvContract in parallel. Without a new file, the path and timestamp keep their current
        /// values, but the status is still set to "pending" and written.
        /// </summary>
        private async Task OnUploadProjectInterestNote()
        {
            var snapshots = new List<BlobVersioned>();
            
            if (projectContract.PinFile != null)
            {
                try
                {
                    // The path is built from the project id and the note id. The returned file is
                    // kept as a snapshot so the catch below can restore it.
                    string filePath = FilePathConstructor.GetPinPath(ProjectInterestNote.ProjectId, ProjectInterestNote.Id);
                    
                    var uploadResponse = await Mediatr.Send(new SaveWithSnapshotRequestCommand { File = projectContract.PinFile, Path = filePath });
                    
                    // A failed upload becomes an exception, so the catch shows the toast and
                    // returns before any note section is written.
                    if (!uploadResponse.Data.IsSuccess) throw new Exception(uploadResponse.Data.Message);
                    
                    projectContract.PinFilePath = uploadResponse.Data.File.Uri;
                    snapshots.Add(uploadResponse.Data.File);
                    // Unix timestamp of the upload time in UTC; this is the long written to
                    // pinUploadedAt below.
                    projectContract.PinUploadedAt = DateTime.UtcNow.ToUnixTimestamp();
                }
                catch (Exception exception)
                {
                    Console.WriteLine(exception.Message);
                    Toaster.Add("Failed to upload the Project Idea Note.", Severity.Error);
                    return;
                }
            }
            
            projectContract.PinStatus = "pending";
            
            // The values are copied onto the note's contract because the write commands below read
            // from it, not from the form model.
            ProjectInterestNote.MrvContract.PinStatus = projectContract.PinStatus;
            ProjectInterestNote.MrvContract.Pin = projectContract.PinFilePath;
            ProjectInterestNote.MrvContract.PinUploadedAt = projectContract.PinUploadedAt;
            
            try
            {
                var tasks = new List<Task<DataCommandClientResponse<ApiResponseDto>>>();
                
                // Each command patches one section of the note, addressed by note id with the
                // project id as partition; the key of Data names the value's type, here "string".
                tasks.Add(Mediatr.Send(new EditPinRequestCommand() { Id = ProjectInterestNote.Id, PartitionId = ProjectInterestNote.ProjectId, Data = new KeyValuePair<string, object>("string", ProjectInterestNote.MrvContract.PinStatus), Section = "mrvContract/pinStatus" })); 
                
                tasks.Add(Mediatr.Send(new EditPinRequestCommand() { Id = ProjectInterestNote.Id, PartitionId = ProjectInterestNote.ProjectId, Data = new KeyValuePair<string, object>("string", ProjectInterestNote.MrvContract.Pin), Section = "mrvContract/pin" }));
                
                tasks.Add(Mediatr.Send(new EditPinRequestCommand() { Id = ProjectInterestNote.Id, PartitionId = ProjectInterestNote.ProjectId, Data = new KeyValuePair<string, object>("long", ProjectInterestNote.MrvContract.PinUploadedAt), Section = "mrvContract/pinUploadedAt" }));
                
                // After WhenAll every task has finished, so reading Result below does not block. A
                // send that throws makes WhenAll throw and also lands in the catch.
                await Task.WhenAll(tasks);
                
                // A single failed section is enough to treat the whole submission as failed.
                if (tasks.Any(x => x.Result.Data.IsSuccess == false)) 
                    throw new Exception("We were unable to process your submission. Please, try later.");
                
                Toaster.Add("Your changes were submitted.", Severity.Success);
            }
            catch (Exception e)
            {
                // Puts the snapshotted blobs back; with no upload the list is empty.
                await Mediatr.Send(new RestoreSnapshotsRequestCommand() { Snapshots = snapshots });
                Console.WriteLine(e);
                Toaster.Add("We were unable to process your submission. Please, try later.", Severity.Error);
            }
            
            // Runs after both success and failure, discarding the snapshots taken above.
            await Mediatr.Send(new DeleteSnapshotsRequestCommand() { Snapshots = snapshots });
        }

        /// <summary>
        /// Same shape as the PIN upload, but a contract file is required: without one it warns and
        /// returns before writing anything. On success the notices are marked "approved" and the
        /// contract "pending", and four sections are written in parallel.
        /// </summary>
        private async Task OnUploadContract()
        {
            var snapshots = new List<BlobVersioned>();

            if (projectContract.ContractFile != null)
            {
                try
                {
                    // The path is built from the project id alone.
                    string filePath = FilePathConstructor.GetAgreementPath(ProjectInterestNote.ProjectId);
                    
                    var uploadResponse = await Mediatr.Send(new SaveWithSnapshotRequestCommand { File = projectContract.ContractFile, Path = filePath });
                    
                    if (!uploadResponse.Data.IsSuccess) throw new Exception(uploadResponse.Data.Message);
                    
                    projectContract.ContractFilePath = uploadResponse.Data.File.Uri;
                    snapshots.Add(uploadResponse.Data.File);
                    projectContract.ContractUploadedAt = DateTime.UtcNow.ToUnixTimestamp();
                }
                catch (Exception exception)
                {
                    Console.WriteLine(exception.Message);
                    Toaster.Add("Failed to upload the contract document.", Severity.Error);
                    return;
                }
            }
            else {
                Toaster.Add("The Project Participation Agreement is required and should be a single .pdf file that does not exceed 10MB.", Severity.Error);
                return;
            }
            
            projectContract.NoticesStatus = "approved";
            
            ProjectInterestNote.MrvContract.NoticesStatus = projectContract.NoticesStatus;
             
            projectContract.ContractStatus = "pending";
            
            ProjectInterestNote.MrvContract.ContractStatus = projectContract.ContractStatus;
            ProjectInterestNote.MrvContract.ContractUploadedAt = projectContract.ContractUploadedAt;
            ProjectInterestNote.MrvContract.Contract = projectContract.ContractFilePath;

            try
            {
                var tasks = new List<Task<DataCommandClientResponse<ApiResponseDto>>>();
                
                tasks.Add(Mediatr.Send(new EditPinRequestCommand() { Id = ProjectInterestNote.Id, PartitionId = ProjectInterestNote.ProjectId, Data = new KeyValuePair<string, object>("string", ProjectInterestNote.MrvContract.NoticesStatus), Section = "mrvContract/noticesStatus" }));
                
                tasks.Add(Mediatr.Send(new EditPinRequestCommand() { Id = ProjectInterestNote.Id, PartitionId = ProjectInterestNote.ProjectId, Data = new KeyValuePair<string, object>("string", ProjectInterestNote.MrvContract.ContractStatus), Section = "mrvContract/contractStatus" }));
                
                tasks.Add(Mediatr.Send(new EditPinRequestCommand() { Id = ProjectInterestNote.Id, PartitionId = ProjectInterestNote.ProjectId, Data = new KeyValuePair<string, object>("long", ProjectInterestNote.MrvContract.ContractUploadedAt), Section = "mrvContract/contractUploadedAt" }));
                
                tasks.Add(Mediatr.Send(new EditPinRequestCommand() { Id = ProjectInterestNote.Id, PartitionId = ProjectInterestNote.ProjectId, Data = new KeyValuePair<string, object>("string", ProjectInterestNote.MrvContract.Contract), Section = "mrvContract/contract" }));
                
                await Task.WhenAll(tasks);
                
                if (tasks.Any(x => x.Result.Data.IsSuccess == false)) 
                    throw new Exception("We were unable to process your submission. Please, try later.");
                
                Toaster.Add("Your changes were submitted.", Severity.Success);
            }
            catch (Exception e)
            {
                await Mediatr.Send(new RestoreSnapshotsRequestCommand() { Snapshots = snapshots });
                Console.WriteLine(e);
                Toaster.Add("We were unable to process your submission. Please, try later.", Severity.Error);
            }
            
            await Mediatr.Send(new DeleteSnapshotsRequestCommand() { Snapshots = snapshots });
        }

        /// <summary>
        /// Fetches the signed contract's bytes by its stored path and hands them to the browser
        /// download service with FileMaxSizes.MB40 and the PDF MIME type. Example: a project titled
        /// "Solar Farm" downloads as "Solar Farm - Signed Contract.pdf".
        /// </summary>
        private async Task OnDownloadSignedContract()
        {
            var fileResponse = await Mediatr.Send(new GetFileContentRequestCommand() { Path = projectContract.SignedContractFilePath });
            
            if (fileResponse.Data.IsSuccess)
            {
                await DownloadFileService.DownloadFile($"{Project.Title} - Signed Contract.pdf", fileResponse.Data.Content, 
                    FileMaxSizes.MB40,
                    "application/pdf");
            }
            else {
                Toaster.Add("Failed to download Signed Contract. Please, try again later.", Severity.Error);
            }
        }

        /// <summary>
        /// Same as the signed contract download, but for the latest PIN path; the button that calls
        /// it is disabled while that path is empty.
        /// </summary>
        private async Task OnDownloadLatestPin()
        {
            var fileResponse = await Mediatr.Send(new GetFileContentRequestCommand() { Path = projectContract.PinFilePath });
            
            if (fileResponse.Data.IsSuccess)
            {
                await DownloadFileService.DownloadFile($"{Project.Title} - Latest Signed Project Interest Note.pdf", fileResponse.Data.Content, 
                    FileMaxSizes.MB40,
                    "application/pdf");
            }
            else {
                Toaster.Add("Failed to download Latest Project Interest Note. Please, try again later.", Severity.Error);
            }
        }

        /// <summary>
        /// Entry point for approval: the drawer calls this with the chosen auditor, which is stored
        /// before OnApprove so the new plan carries it.
        /// </summary>
        private async Task OnAuditorSelected(SuggestedAuditor auditor)
        {
            suggestedAuditor = auditor;
            await OnApprove();
        }
        
        /// <summary>
        /// Validates the form and, if it is valid, runs approval as a chain of server steps. Each
        /// successful step adds an entry to saveList; a failing step shows a toast and rethrows to
        /// the outer catch, which replays saveList to undo the earlier steps. An invalid form ends
        /// the method with no toast and no refresh.
        /// </summary>
        private async Task OnApprove()
        {
            await formApplicant.Validate();
            
            // Undo log: the key names the kind of step, and the value holds what its undo needs,
            // such as an area id, the earlier PIN path or an id pair.
            var saveList = new List<KeyValuePair<string, object>>(); 
            
            if (formApplicant.IsValid)
            {
                try
                {
                   // The statuses are set on the note in memory first; they reach the server only
                   // with the note writes further down.
                   projectContract.SignedContractStatus = "approved";
                   ProjectInterestNote.MrvContract.SignedContractStatus = projectContract.SignedContractStatus;
                   ProjectInterestNote.MrvContract.Status = "approved";
                   
                   // This status is not written by the note commands below; it reaches the server
                   // as part of the plan's ProjectBaselineDetermination.
                   ProjectInterestNote.ProjectBaselineDetermination.Status = "approved";
                   
                   ProjectInterestNote.Status = "approved";
                   
                   #region Project Areas
                   try
                   {
                       // One project area part is created per field, one request at a time. Each
                       // is recorded right after it succeeds, so a later failure deletes exactly
                       // the parts already created.
                       foreach (var field in ProjectInterestNote.ProjectArea.Fields)
                       {
                           var projectAreaPart = new ProjectAreaPart();
                           
                           // check if it is a legacy id
                           projectAreaPart.Id = (string.IsNullOrEmpty(field.Id)) ? Guid.NewGuid().ToString() : field.Id;
                           projectAreaPart.ProjectId = ProjectInterestNote.ProjectId;
                           
                           projectAreaPart.ComputedArea = field.ComputedArea;
                           // SoilDensity starts at its type's default value.
                           projectAreaPart.SoilDensity = default;

                           List<GoogleMapsComponents.Maps.LatLngLiteral> polyBounds = new List<GoogleMapsComponents.Maps.LatLngLiteral>();

                           // All polygons of the field are flattened, in order, into one
                           // coordinate list. Example: if the two polygons of a field convert to 4
                           // and 5 points, the part gets one polygon of 9 coordinates.
                           foreach (var polygon in field.Boundaries)
                           {
                               var googleCoordinates = BrideNex.Shared.PolygonUtils.ToGoogleCoordinates(polygon.Boundaries);
                               polyBounds.AddRange(googleCoordinates);
                           }

                           // Google LatLngLiteral points become the model's Coordinate, with Lat
                           // mapped to Latitude and Lng to Longitude.
                           projectAreaPart.Bounds = new ProjectAreaPolygon()
                           {
                               Coordinates = polyBounds.ConvertAll(c => new Coordinate() { Latitude = c.Lat, Longitude = c.Lng }),
                           };
                           
                           // The owner id travels with the command; the revert sends the same
                           // owner id when deleting.
                           var saveProjectAreaResponse = await Mediatr.Send(new CreateProjectAreaRequestCommand() { ProjectAreaPart = projectAreaPart, ProjectOwnerId = ProjectInterestNote.ProjectOwnerId});

                           if (!saveProjectAreaResponse.Data.IsSuccess) throw new Exception(saveProjectAreaResponse.Data.Message);

                           saveList.Add(new KeyValuePair<string, object>("ProjectAreaContainer.CreateProjectAreaAsync", projectAreaPart.Id));
                       }
                       
                       // Shown once after the loop; with no fields nothing is created and the
                       // toast still appears.
                       Toaster.Add("Project areas added to the project.", Severity.Success);
                   }
                   catch (Exception exception)
                   {
                       Console.WriteLine(exception);
                       Toaster.Add("We were unable to process your submission. Please, try later.", Severity.Error);
                       // Rethrown so the outer catch runs the undo for the areas already created.
                       throw exception;
                   }
                   #endregion
                   
                   try
                   {
                       var tasks = new List<Task<DataCommandClientResponse<ApiResponseDto>>>();

                       // Recorded before the two note writes, with the signed PIN's path as it is now
                       // (the plan's path rewrites below change the shared contract), so the undo
                       // also reverts a write that succeeded when the other one failed.
                       saveList.Add(new KeyValuePair<string, object>("ProjectOnboardingContainer.EditAsync", ProjectInterestNote.MrvContract.Pin));

                       // The whole MrvContract object is written as one section, carrying the
                       // approved statuses set above.
                       tasks.Add(Mediatr.Send(new EditPinRequestCommand() { Id = ProjectInterestNote.Id, PartitionId = ProjectInterestNote.ProjectId, Data = new KeyValuePair<string, object>("MrvContract", ProjectInterestNote.MrvContract), Section = "mrvContract" }));

                       tasks.Add(Mediatr.Send(new EditPinRequestCommand() { Id = ProjectInterestNote.Id, PartitionId = ProjectInterestNote.ProjectId, Data = new KeyValuePair<string, object>("string", ProjectInterestNote.Status), Section = "status" }));

                       await Task.WhenAll(tasks);

                       if (tasks.Any(x => x.Result.Data.IsSuccess == false))
                               throw new Exception("We were unable to process your submission. Please, try later.");
                       
                       Toaster.Add("Congratulations, the Project Interest Note was approved!", Severity.Success);
                   }
                       
                   catch (Exception exception)
                   {
                       Console.WriteLine(exception);
                       Toaster.Add("We were unable to process your submission. Please, try later.", Severity.Error);
                       throw exception;
                   }

                   // The plan is assembled from the note's sections; only BaselineGhgSsr starts
                   // from a fresh form model's entity instead of the note. Its id is generated
                   // here and also goes into the period's PDRP link, before the plan exists on the
                   // server.
                   var projectDesignReviewPlan = new ProjectDesignReviewPlan();
                   
                   projectDesignReviewPlan.Id = Guid.NewGuid().ToString();
                   projectDesignReviewPlan.ProjectId = ProjectInterestNote.ProjectId;
                   projectDesignReviewPlan.ProjectOwnerId = ProjectInterestNote.ProjectOwnerId;
                   projectDesignReviewPlan.ProjectOwner = ProjectInterestNote.ProjectOwner;
                   projectDesignReviewPlan.PropertyOwner = ProjectInterestNote.PropertyOwner;
                   projectDesignReviewPlan.ProjectManager = ProjectInterestNote.ProjectManager;
                   projectDesignReviewPlan.ProjectParties = ProjectInterestNote.ProjectParties;
                   projectDesignReviewPlan.ProjectLocation = ProjectInterestNote.ProjectLocation;
                   projectDesignReviewPlan.ProjectDescription = ProjectInterestNote.ProjectDescription;
                   projectDesignReviewPlan.ProjectArea = ProjectInterestNote.ProjectArea;
                   projectDesignReviewPlan.ProjectPriorConditions = ProjectInterestNote.ProjectPriorConditions;
                   projectDesignReviewPlan.BaselineGhgSsr = new ProjectBaselineGhgSsrFormModel().ToDbEntity();
                   projectDesignReviewPlan.ProjectSdg = ProjectInterestNote.ProjectSdg;
                   projectDesignReviewPlan.ProjectRegulation = ProjectInterestNote.ProjectRegulation;
                   projectDesignReviewPlan.ProjectTimeline = ProjectInterestNote.ProjectTimeline;
                   projectDesignReviewPlan.ProjectBaselineDetermination = ProjectInterestNote.ProjectBaselineDetermination;
                   projectDesignReviewPlan.MrvContract = ProjectInterestNote.MrvContract;
                   projectDesignReviewPlan.SuggestedAuditor = suggestedAuditor;
                   
                   // Project summary stored on the period, with status "inProgress" and period
                   // status "listed". A null ProjectOwner or Address on Project throws here,
                   // inside the outer try, so the revert runs.
                   var project = new ProjectShort();
                   project.Id = Project.Id;
                   project.Title = Project.Title;
                   project.Status = "inProgress";
                   project.PeriodStatus = "listed";
                   project.ProjectOwner = new UserShort()
                       {
                           Id = Project.ProjectOwner.Id,
                           Name = Project.ProjectOwner.Name,
                           Email = Project.ProjectOwner.Email,
                           Phone = Project.ProjectOwner.Phone,
                       };
                   project.Address = new Address()
                   {
                       Line1 = Project.Address.Line1,
                       Line2 = Project.Address.Line2,
                       City = Project.Address.City,
                       State = Project.Address.State,
                       Country = Project.Address.Country,
                       PostalCode = Project.Address.PostalCode,
                   };
                   
                   var projectPeriod = new ProjectPeriod();
                   
                   projectPeriod.Id = Guid.NewGuid().ToString();
                   // StartDate and EndDate come from the timeline's baseline and first-period
                   // measurement dates.
                   projectPeriod.Status = "listed";
                   projectPeriod.ProjectId = projectDesignReviewPlan.ProjectId;
                   projectPeriod.ProjectSdg = ProjectInterestNote.ProjectSdg.Sdg;
                   projectPeriod.Project = project;
                   projectPeriod.StartDate = projectDesignReviewPlan.ProjectTimeline.BaselineMeasurementDate;
                   projectPeriod.EndDate = projectDesignReviewPlan.ProjectTimeline.FirstPeriodMeasurementDate;

                   // Links the period to the plan through the plan's pre-generated id.
                   var pdrp = new ProjectPeriodPDRP();
                   pdrp.PdrpId = projectDesignReviewPlan.Id;
                   pdrp.Status = "listed";
                   projectPeriod.Pdrps.Add(pdrp);

                   try
                  {
                      // The period is created before the plan because the plan needs the period's
                      // id.
                      var projectPeriodResponse = await Mediatr.Send(new CreateProjectPeriodRequestCommand() { ProjectPeriod = projectPeriod });

                      if (!projectPeriodResponse.Data.IsSuccess) throw new Exception(projectPeriodResponse.Data.Message);
                      
                      // The returned period replaces the local one, so its id is the one used by
                      // the plan and by the undo entry; the ?. operators below keep a null period
                      // from throwing there, and the revert skips a pair with an empty part.
                      projectPeriod = projectPeriodResponse.Data.ProjectPeriod;
                      
                      saveList.Add(new KeyValuePair<string, object>("ProjectPeriodContainer.CreateProjectPeriodAsync", new Tuple<string, string>(projectPeriod?.Id, projectPeriod?.ProjectId)));
                      
                      Toaster.Add("The Project Period Was Created!", Severity.Success);
                  }
                  catch (Exception exception)
                  {
                      Console.WriteLine(exception);
                      Toaster.Add("We were unable to create the Project Period. Please, try later.", Severity.Error);
                      throw exception;
                  }
                  
                  try
                  {
                      // If the period response held no period, projectPeriod is null here and this
                      // line throws, which undoes the earlier steps.
                      projectDesignReviewPlan.ProjectPeriodId = projectPeriod.Id;

                      // Copies the note's files to the plan's location. The response maps each old
                      // path to its new one and is stored in filePaths, which the revert also uses
                      // to delete the copies.
                      var copyPinToPdrpCommand = new CopyPinToPdrpRequestCommand()
                      {
                          ProjectId = projectDesignReviewPlan.ProjectId,
                          ProjectPeriodId = projectDesignReviewPlan.ProjectPeriodId,
                          PdrpId = projectDesignReviewPlan.Id,
                          PinId = ProjectInterestNote.Id
                      };

                      var response = await Mediatr.Send(copyPinToPdrpCommand);

                      if (!response.Data.IsSuccess) throw new Exception(response.Data.Message);

                      filePaths = response.Data.Files;

                      // Parties are matched between the note and the plan with ==, and only
                      // matches get their government id rewritten. A path with no entry in
                      // filePaths becomes an empty string.
                      foreach (var propertyOwner in ProjectInterestNote.PropertyOwner.Parties)
                      {
                          var pdrpParty = projectDesignReviewPlan.PropertyOwner.Parties.Find(item => item == propertyOwner);
                          
                          // Party
                          if (pdrpParty != null)
                          {
                              pdrpParty.GovernmentId = GetFilePath(propertyOwner.GovernmentId);

                              if (pdrpParty.ProjectProponent != null)
                                  pdrpParty.ProjectProponent.GovernmentId = GetFilePath(propertyOwner.ProjectProponent.GovernmentId);
                          }
                      }
                      
                      foreach (var party in ProjectInterestNote.ProjectParties.Parties)
                      {
                          var pdrpParty = projectDesignReviewPlan.ProjectParties.Parties.Find(item => item == party);
                          
                          // Party
                          if (pdrpParty != null)
                              pdrpParty.GovernmentId = GetFilePath(party.GovernmentId);
                      }
                      
                      // Fields with no match in the plan are skipped. For matched fields every
                      // file reference is remapped, including the source of each boundary and
                      // excluded area.
                      foreach (var field in ProjectInterestNote.ProjectArea.Fields)
                      {
                          var pdrpField = projectDesignReviewPlan.ProjectArea.Fields.Find(item => item == field);
                          
                          if (pdrpField == null) continue;
                          
                          pdrpField.OwnershipDocuments = GetFilePath(field.OwnershipDocuments);
                          pdrpField.PermissionDocument = GetFilePath(field.PermissionDocument);
                          
                          foreach (var p in pdrpField.Boundaries) p.Source = GetFilePath(p.Source);
                          foreach (var p in pdrpField.Excluded) p.Source = GetFilePath(p.Source);
                      }
                      
                      projectDesignReviewPlan.ProjectArea.Boundaries = GetFilePath(ProjectInterestNote.ProjectArea.Boundaries);
                      projectDesignReviewPlan.ProjectOwner.GovernmentId = GetFilePath(ProjectInterestNote.ProjectOwner.GovernmentId);
                      
                      if (projectDesignReviewPlan.ProjectOwner.ProjectProponent != null  && ProjectInterestNote.ProjectOwner.ProjectProponent != null)
                          projectDesignReviewPlan.ProjectOwner.ProjectProponent.GovernmentId = GetFilePath(ProjectInterestNote.ProjectOwner.ProjectProponent.GovernmentId);
                      
                      projectDesignReviewPlan.ProjectManager.GovernmentId = GetFilePath(ProjectInterestNote.ProjectManager.GovernmentId);
                      
                      if (projectDesignReviewPlan.ProjectManager.ProjectProponent != null && ProjectInterestNote.ProjectManager.ProjectProponent != null)
                          projectDesignReviewPlan.ProjectManager.ProjectProponent.GovernmentId = GetFilePath(ProjectInterestNote.ProjectManager.ProjectProponent.GovernmentId);
                      
                      projectDesignReviewPlan.ProjectPriorConditions.ProofDocuments = GetFilePath(ProjectInterestNote.ProjectPriorConditions.ProofDocuments);
                      projectDesignReviewPlan.ProjectRegulation.Summary = GetFilePath(ProjectInterestNote.ProjectRegulation.Summary);
                      
                      // The signed PIN path is remapped to its copy; the two contract paths below
                      // keep the note's own paths.
                      projectDesignReviewPlan.MrvContract.Pin = GetFilePath(ProjectInterestNote.MrvContract.Pin);
                      
                      // Do not copy contract for now
                      projectDesignReviewPlan.MrvContract.Contract = ProjectInterestNote.MrvContract.Contract;
                      projectDesignReviewPlan.MrvContract.SignedContract = ProjectInterestNote.MrvContract.SignedContract;
                      
                      // Created last, after every path has been remapped; only a successful
                      // response adds the plan to the undo log.
                      var pdrpResponse = await Mediatr.Send(new CreatePdrpRequestCommand() { Pdrp = projectDesignReviewPlan });

                      if (!pdrpResponse.Data.IsSuccess) throw new Exception(pdrpResponse.Data.Message);

                      // Save the created project design and review plan ID and ProjectPeriodID
                      projectDesignReviewPlan = pdrpResponse.Data.Pdrp;
                      saveList.Add(new KeyValuePair<string, object>("ProjectDesignReviewPlanContainer.CreateAsync", new Tuple<string, string>(projectDesignReviewPlan?.Id, projectDesignReviewPlan?.ProjectPeriodId)));
                      
                      Toaster.Add("Congratulations, the Project Design and Review Plan Was Initialized!", Severity.Success);
                  }
                  catch (Exception exception)
                  {
                      Console.WriteLine(exception);
                      Toaster.Add("We were unable to create the Project Design and Review Plan. Please, try later.", Severity.Error);
                      throw exception;
                  }
                  
                }
                catch (Exception fe)
                {
                   // REVERT
                   foreach (var save in saveList)
                   {
                       // Entries are undone in the order they were recorded, not in reverse.
                       // Example: if plan creation fails after two areas, the note writes and the
                       // period, the two areas are deleted, the note is set back to pending, the
                       // period is deleted, and then the copied blobs are removed.
                       switch (save.Key)
                       {
                           case "ProjectAreaContainer.CreateProjectAreaAsync":
                               // Each area entry holds its part id as a string.
                               await Mediatr.Send(new DeleteProjectAreaRequestCommand() { Id = save.Value as string, ProjectOwnerId = ProjectInterestNote.ProjectOwnerId });
                               break;
                           case "ProjectPeriodContainer.CreateProjectPeriodAsync":

                               // Period and plan entries hold an id pair; a pair with a missing id
                               // is skipped rather than sent.
                               if (save.Value != null)
                               {
                                   var tuple = (Tuple<string, string>)save.Value;
                                   if (tuple != null && !string.IsNullOrEmpty(tuple.Item1) && !string.IsNullOrEmpty(tuple.Item2))
                                       await Mediatr.Send(new DeleteProjectPeriodRequestCommand() { Id = tuple.Item1, ProjectId = tuple.Item2 });
                               }
                               break;
                           // The contract goes back to "pending" with its signed PIN's own path, and the note to "pending", both written back.
                           case "ProjectOnboardingContainer.EditAsync":
                               ProjectInterestNote.MrvContract.Pin = save.Value as string;
                               ProjectInterestNote.MrvContract.Status = "pending";
                               ProjectInterestNote.MrvContract.SignedContractStatus = "pending";
                               ProjectInterestNote.Status = "pending";
                               await Mediatr.Send(new EditPinRequestCommand() { Id = ProjectInterestNote.Id, PartitionId = ProjectInterestNote.ProjectId, Data = new KeyValuePair<string, object>("MrvContract", ProjectInterestNote.MrvContract), Section = "mrvContract" });
                               await Mediatr.Send(new EditPinRequestCommand() { Id = ProjectInterestNote.Id, PartitionId = ProjectInterestNote.ProjectId, Data = new KeyValuePair<string, object>("string", ProjectInterestNote.Status), Section = "status" });
                               break;
                           case "ProjectDesignReviewPlanContainer.CreateAsync":

                               if (save.Value != null)
                               {
                                   var tuple = (Tuple<string, string>)save.Value;
                                   if (tuple != null && !string.IsNullOrEmpty(tuple.Item1) && !string.IsNullOrEmpty(tuple.Item2))
                                       await Mediatr.Send(new DeletePdrpRequestCommand() { Id = tuple.Item1, ProjectPeriodId = tuple.Item2 });
                               }
                               break;
                       }
                   }

                   // Deletes each copied blob by its new path, taken from the values of filePaths;
                   // skipped when the map is null or empty.
                   if (filePaths != null && filePaths.Count > 0)
                   {
                       await Mediatr.Send(new DeleteBlobsRequestCommand() { Blobs = filePaths.Select(x => x.Value).ToList() });
                   }

                   Console.WriteLine(fe);
                    Toaster.Add("We were unable to initialize the Project Design and Review Plan. Please, try later.", Severity.Error);
                }
               
               // Asks the page to refresh after success or revert alike; not reached when the form
               // is invalid.
               RefreshPage.CallRequestRefresh();  
            }
        }
        
        /// <summary>
        /// Looks up the new path of a note file in filePaths. When nothing matches, FirstOrDefault
        /// yields a default pair whose Key is null, so the method returns an empty string. Example:
        /// with the map "a.pdf" to "b.pdf", "a.pdf" gives "b.pdf" and "c.pdf" gives ""; null never
        /// matches a dictionary key and also gives "".
        /// </summary>
        private string GetFilePath(string pinFile)
        {
            if (!string.IsNullOrEmpty(filePaths.Where(s => s.Key == pinFile).FirstOrDefault().Key))
            {
                return filePaths.Where(s => s.Key == pinFile).FirstOrDefault().Value;
            }
            else
            {
                return "";
            }
        }
        
    }
}
