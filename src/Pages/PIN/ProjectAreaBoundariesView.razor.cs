/*
 * Shows and edits the boundaries part of a project interest note's project area. The page offers a
 * form over a copy of the stored area, per-field save, revert and delete, a whole-form save, and
 * zip downloads of boundary files. OnParametersSet rebuilds the form model from
 * ProjectInterestNote.ProjectArea each time parameters arrive, and the child field form calls back
 * into this component with a field and its index. Saving first uploads a field's pending files
 * through SaveFieldFiles, which writes the returned URIs onto the field. It then sends
 * EditPinRequestCommand edits for the field data, the boundaries status and the update time in
 * parallel.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;
using BrideNex.Shared.Responses.Base;
using BrideNex.Commons.Client.Commands;
using Zaldetor.Model.Projects;
using Zaldetor.Model.Projects.PIN;
using BrideNex.Commons.Client.Forms.Projects.PIN.Model;
using MediatR;
using BrideNex.Shared.Constants;
using BlazorDownloadFile;
using BrideNex.Shared;
using Microsoft.AspNetCore.Components.Rendering;
using BrideNex.Commons.Client.Services;
using BrideNex.Shared.Responses;
using BrideNex.Commons.Client.Forms.Projects.PIN;
using Zaldetor.CosmosDB.Extensions;
using BrideNex.Shared.Model;

namespace BrideNex.Program.Manager.Client.Pages.PIN
{
    public class ProjectAreaBoundariesView : ComponentBase
    {
        /// <summary>
        /// Only the value "reviewer" matters here. It makes the form read-only whatever the note's
        /// status is.
        /// </summary>
        [Parameter] public string PmRole { get; set; } = string.Empty;

        /// <summary>
        /// Used only to call the ScrollToTop JavaScript function at the start of a whole-form save.
        /// </summary>
        [Inject] private IJSRuntime JsRuntime { get; set; }

        [Inject] private ISnackbar Toaster { get; set; } = default!;

        [Inject] private IBlazorDownloadFileService DownloadFileService { get; set; } = default!;

        /// <summary>
        /// CallRequestRefresh is called after deletes, after whole saves, after a failed upload
        /// during a whole save, and after a field patch that leaves the whole form valid.
        /// </summary>
        [Inject] private IRefreshRequestService RefreshPage { get; set; }

        [Inject] private IMediator Mediatr { get; set; }

        /// <summary>
        /// The stored copy of the note. Per-field operations read and overwrite ProjectArea.Fields
        /// by position, so its order must match projectArea.Fields.
        /// </summary>
        [Parameter] public ProjectInterestNote ProjectInterestNote { get; set; } = new ProjectInterestNote();

        [Parameter] public Project Project { get; set; } = new Project();

        /// <summary>
        /// Replaced by the rendered MudForm through reference capture. Validate and IsValid on it
        /// check projectArea against projectAreaValidator.
        /// </summary>
        private MudForm formApplicant = new MudForm();

        private ProjectAreaFormModel.ProjectAreaBoundariesFluentValidator projectAreaValidator = new ProjectAreaFormModel.ProjectAreaBoundariesFluentValidator();

        /// <summary>
        /// The editable copy bound to the form. It is rebuilt from ProjectInterestNote.ProjectArea
        /// in OnParametersSet and after each successful write, so unsaved edits in other fields are
        /// replaced by their stored values at those points.
        /// </summary>
        private ProjectAreaFormModel projectArea = new ProjectAreaFormModel();

        /// <summary>
        /// Set by reference capture after the first render. It is checked for null before ResetSave
        /// or UpdateField is called.
        /// </summary>
        private ProjectAreaBoundariesForm ProjectAreaBoundariesForm = default!;

        private bool isEditable;

        /// <summary>
        /// Controls only whether the Save button is rendered. It is set from isEditable only in
        /// OnParametersSet, so the button stays while OnSave turns isEditable off.
        /// </summary>
        private bool canSave;

        /// <summary>
        /// Lays out a last-updated stamp, a status box, the MudForm wrapping the field form and,
        /// when canSave is set, a Save button. The sequence numbers identify each frame for
        /// diffing, so each must stay unique and fixed for its position.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<MudBlazor.MudItem>(0);
            __builder.AddAttribute(1, "lg", 12);
            __builder.AddAttribute(2, "Class", "updatedate-tr-sticky mb-5");
            __builder.AddAttribute(3, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.OpenComponent<BrideNex.Commons.Client.Input.LastUpdatedTime>(4);
                __builder2.AddAttribute(5, "UpdatedAt", ProjectInterestNote.ProjectArea.BoundariesUpdatedAt);
                __builder2.CloseComponent();
            }
            ));
            __builder.CloseComponent();
            __builder.AddMarkupContent(6, "\r\n\r\n");
            __builder.OpenComponent<BrideNex.Commons.Client.Forms.Projects.InfoBoxes.PMSectionStatusInfoBox>(7);
            // The status box always receives true, whatever isEditable holds.
            __builder.AddAttribute(8, "IsEditable", true);
            __builder.AddAttribute(9, "Status", ProjectInterestNote.ProjectArea.BoundariesStatus);
            __builder.CloseComponent();
            __builder.AddMarkupContent(10, "\r\n\r\n");
            __builder.OpenComponent<MudBlazor.MudForm>(11);
            __builder.AddAttribute(12, "Model", projectArea);
            // MudForm calls this for each validated property with the model and the property name,
            // and shows the returned messages.
            __builder.AddAttribute(13, "Validation", (Func<object, string, Task<IEnumerable<string>>>)projectAreaValidator.ValidateValue);
            __builder.AddAttribute(14, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.OpenComponent<BrideNex.Commons.Client.Forms.Projects.PIN.ProjectAreaBoundariesForm>(15);
                __builder2.AddAttribute(16, "ProjectAreaFormModelInput", projectArea);
                __builder2.AddAttribute(17, "IsEditable", isEditable);
                // Revert and patch are passed as plain delegates, not EventCallbacks, so Blazor
                // does not re-render this component after them. The handlers instead call
                // UpdateField on the child form.
                __builder2.AddAttribute(18, "OnRevertField", (Func<BrideNex.Commons.Client.Forms.Projects.PIN.Model.ProjectAreaFieldFormModel, int, Task>)OnRevertField);
                __builder2.AddAttribute(19, "OnPatchField", (Func<BrideNex.Commons.Client.Forms.Projects.PIN.Model.ProjectAreaFieldFormModel, int, Task>)OnPatchFieldAsync);
                // The child raises a (model, field id) tuple, which is split into the two handler
                // arguments.
                __builder2.AddAttribute(20, "OnDeleteProjectAreaField", EventCallback.Factory.Create<(BrideNex.Commons.Client.Forms.Projects.PIN.Model.ProjectAreaFormModel, string)>(this, (Func<(BrideNex.Commons.Client.Forms.Projects.PIN.Model.ProjectAreaFormModel, string), Task>)((e) => OnDeleteProjectAreaField(e.Item1, e.Item2))));
                __builder2.AddAttribute(21, "OnDownloadBoundariesFile", EventCallback.Factory.Create(this, async () =>
                {
                    await OnDownloadBoundariesFile();
                }
                ));
                // Both document events go to the same handler, which zips a field's boundary and
                // excluded files together.
                __builder2.AddAttribute(22, "OnDownloadProjectAreaExludedBoundariesDocument", EventCallback.Factory.Create<ProjectAreaFieldFormModel>(this, (System.Func<ProjectAreaFieldFormModel, Task>)(async (e) =>
                {
                    await OnDownloadProjectAreaBoundariesDocument(e);
                })));
                __builder2.AddAttribute(23, "OnDownloadProjectAreaBoundariesDocument", EventCallback.Factory.Create<ProjectAreaFieldFormModel>(this, (System.Func<ProjectAreaFieldFormModel, Task>)(async (e) =>
                {
                    await OnDownloadProjectAreaBoundariesDocument(e);
                })));
                // Captures the child so OnSave, OnRevertField and OnPatchFieldAsync can call its
                // methods.
                __builder2.AddComponentReferenceCapture(24, __value => ProjectAreaBoundariesForm = (BrideNex.Commons.Client.Forms.Projects.PIN.ProjectAreaBoundariesForm)__value);
                __builder2.CloseComponent();
            }
            ));
            __builder.AddComponentReferenceCapture(25, __value => formApplicant = (MudBlazor.MudForm)__value);
            __builder.CloseComponent();

            if (canSave)
            {
                __builder.OpenElement(26, "div");
                __builder.AddAttribute(27, "class", "mt-10");
                __builder.OpenComponent<BrideNex.Commons.Client.Shared.Misc.LoadingButton>(28);
                __builder.AddAttribute(29, "ButtonType", MudBlazor.ButtonType.Button);
                __builder.AddAttribute(30, "Variant", MudBlazor.Variant.Filled);
                __builder.AddAttribute(31, "Color", MudBlazor.Color.Primary);
                // The button raises a string argument, which this handler ignores.
                __builder.AddAttribute(32, "OnClick", EventCallback.Factory.Create<string>(this, async () =>
                {
                    await OnSave();
                }
                ));
                __builder.AddAttribute(33, "Text", "Save");
                __builder.AddAttribute(34, "LoadingText", "Saving");
                __builder.CloseComponent();
                __builder.CloseElement();
            }
        }

        /// <summary>
        /// Runs on every parameter set, including the first. Example: Status "draft" with PmRole
        /// "reviewer" gives isEditable false, and so canSave false. Status "draft" with PmRole
        /// "manager" gives true for both.
        /// </summary>
        protected override void OnParametersSet()
        {
            projectArea = new ProjectAreaFormModel(ProjectInterestNote.ProjectArea);
            
            isEditable = ProjectInterestNote.Status != "approved" && !(PmRole == "reviewer");

            canSave = isEditable;
        }

        /// <summary>
        /// projectAreaModel is the form model the child raises with the delete. The stored field is
        /// looked up before the stored area is replaced by that model, because its blob sources are
        /// read from the stored copy.
        /// </summary>
        private async Task OnDeleteProjectAreaField(ProjectAreaFormModel projectAreaModel, string fieldId)
        {
            var removingItem = ProjectInterestNote.ProjectArea.Fields.FirstOrDefault(x => x.Id == fieldId);

            // The status is set to "approved" here without validating the form, unlike
            // OnPatchFieldAsync.
            ProjectInterestNote.ProjectArea = projectAreaModel.ToDbEntity();
            ProjectInterestNote.ProjectArea.BoundariesStatus = "approved";
            ProjectInterestNote.ProjectArea.BoundariesUpdatedAt = DateTime.UtcNow.ToUnixTimestamp();

            try
            {
                List<Task<DataCommandClientResponse<ApiResponseDto>>> tasks = new List<Task<DataCommandClientResponse<ApiResponseDto>>>();
                
                if (removingItem != null)
                {
                    // The boundary and excluded blobs of the removed field are deleted here. When the Id is
                    // not in the stored list, as with a field that was never saved, nothing is
                    // deleted.
                    tasks.Add(Mediatr.Send(new DeleteBlobsRequestCommand { Blobs = removingItem.Boundaries.Concat(removingItem.Excluded).Select(x => x.Source).ToList() }));
                }
                
                // The whole Fields list is written in one edit. Only this edit sets
                // IsResetProjectContract.
                tasks.Add(Mediatr.Send(new EditPinRequestCommand { 
                    Id = ProjectInterestNote.Id,
                    PartitionId = ProjectInterestNote.ProjectId,
                    Data =  new KeyValuePair<string, object>("List", ProjectInterestNote.ProjectArea.Fields),
                    Section = "projectArea/fields",
                    IsResetProjectContract = true
                }));

                tasks.Add(Mediatr.Send(new EditPinRequestCommand
                {
                    Id = ProjectInterestNote.Id,
                    PartitionId = ProjectInterestNote.ProjectId,
                    Data = new KeyValuePair<string, object>("string", ProjectInterestNote.ProjectArea.BoundariesStatus),
                    Section = "projectArea/boundariesStatus",
                }));

                tasks.Add(Mediatr.Send(new EditPinRequestCommand
                {
                    Id = ProjectInterestNote.Id,
                    PartitionId = ProjectInterestNote.ProjectId,
                    Data = new KeyValuePair<string, object>("long", ProjectInterestNote.ProjectArea.BoundariesUpdatedAt),
                    Section = "projectArea/boundariesUpdatedAt",
                })); ;

                // If any send throws, WhenAll rethrows into the catch below. Otherwise every task
                // is complete, so reading Result afterwards does not block.
                await Task.WhenAll(tasks);
                
                if (tasks.Any(x => x.Result.Data.IsSuccess == false))
                {
                    // This exception is caught just below, so the user sees the catch's error
                    // toast instead of this text.
                    throw new Exception("We were unable to process your submission. Please, try later.");
                }

                Toaster.Add("Your changes were submitted.", Severity.Success);
            }
            catch (Exception ex) 
            {
                Console.WriteLine(ex);
                Toaster.Add("The server was unable to process this request. Please, try later.", Severity.Error);
            }

            // The refresh is requested whether the writes succeeded or failed.
            RefreshPage.CallRequestRefresh();
        }
        /// <summary>
        /// Validates, uploads every field's pending files, then writes the whole area, status and
        /// timestamp. When the form is invalid, nothing is uploaded or sent.
        /// </summary>
        private async Task OnSave()
        {
            // Validate must finish before IsValid is read, or IsValid would reflect the previous
            // validation.
            await formApplicant.Validate();
                        
            if (formApplicant.IsValid)
            {
                // Locks the form while files upload.
                isEditable = false;
                await JsRuntime.InvokeVoidAsync("ScrollToTop");

                // index and i always advance together. A field whose files fail stops the whole
                // save before any record edit is sent, and editing stays disabled until the refresh
                // sets the parameters again.
                for (int index = 0, i = 0; i < projectArea.Fields.Count; index++, i++) 
                {
                    // No snapshot list is passed, so SaveFieldFiles keeps its snapshots in a list
                    // of its own, and this method neither restores nor deletes them.
                    var success = await SaveFieldFiles(projectArea.Fields[i], index);
                    if (success == false)
                    {
                        RefreshPage.CallRequestRefresh();
                        return;
                    }
                }

                // The form model now carries the Source URIs set by SaveFieldFiles, so the stored
                // fields point at the uploaded blobs.
                ProjectInterestNote.ProjectArea = projectArea.ToDbEntity();
                ProjectInterestNote.ProjectArea.BoundariesStatus = "approved";
                ProjectInterestNote.ProjectArea.BoundariesUpdatedAt = DateTime.UtcNow.ToUnixTimestamp();

                try
                {
                    List<Task<DataCommandClientResponse<ApiResponseDto>>> tasks = new List<Task<DataCommandClientResponse<ApiResponseDto>>>();

                    // The same three edits as in OnDeleteProjectAreaField, built from the area
                    // just taken from the form.
                    tasks.Add(Mediatr.Send(new EditPinRequestCommand { 
                        Id = ProjectInterestNote.Id,
                        PartitionId = ProjectInterestNote.ProjectId,
                        Data =  new KeyValuePair<string, object>("List", ProjectInterestNote.ProjectArea.Fields),
                        Section = "projectArea/fields",
                        IsResetProjectContract = true
                    }));

                    tasks.Add(Mediatr.Send(new EditPinRequestCommand
                    {
                        Id = ProjectInterestNote.Id,
                        PartitionId = ProjectInterestNote.ProjectId,
                        Data = new KeyValuePair<string, object>("string", ProjectInterestNote.ProjectArea.BoundariesStatus),
                        Section = "projectArea/boundariesStatus",
                    }));

                    tasks.Add(Mediatr.Send(new EditPinRequestCommand
                    {
                        Id = ProjectInterestNote.Id,
                        PartitionId = ProjectInterestNote.ProjectId,
                        Data = new KeyValuePair<string, object>("long", ProjectInterestNote.ProjectArea.BoundariesUpdatedAt),
                        Section = "projectArea/boundariesUpdatedAt",
                    })); ;

                    await Task.WhenAll(tasks);
                    
                    if (tasks.Any(x => x.Result.Data.IsSuccess == false))
                    {
                        throw new Exception("We were unable to process your submission. Please, try later.");
                    }

                    // Rebuilds the form copy from the stored area, which picks up the new Sources
                    // and drops any pending SourceFile references held by the old model.
                    projectArea = new ProjectAreaFormModel(ProjectInterestNote.ProjectArea);
                    
                    Toaster.Add("Your changes were submitted.", Severity.Success);

                    if (ProjectAreaBoundariesForm != null) 
                    {
                        // Called only after all three edits report success.
                        ProjectAreaBoundariesForm.ResetSave();
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    Toaster.Add("We were unable to process your submission. Please, try later.", Severity.Error);
                }
        
                // Editing is enabled again unless the note's status is "approved". This runs after
                // both success and failure.
                isEditable = ProjectInterestNote.Status != "approved";
                RefreshPage.CallRequestRefresh();
            }
            else 
            {
                // No upload or edit has been sent at this point.
                Toaster.Add($"Failed to save form. Please ensure area information for all farms and fields is complete.", Severity.Error);
            }
        }

        /// <summary>
        /// Fetches the stored application boundaries archive by path through DownloadFile, which
        /// has a 40 MB limit. The archive is named after the project's entity.
        /// </summary>
        private async Task OnDownloadBoundariesFile() 
        {
            await DownloadFile(projectArea.BoundariesFilePath, "application/zip", $"{Project.TitleComponents.Entity} - Application Form Boundaries.zip");
        }

        /// <summary>
        /// Asks the server to bundle one field's boundary and excluded files, and saves the result
        /// as "&lt;FieldName&gt;.zip" with an 80 MB limit.
        /// </summary>
        private async Task OnDownloadProjectAreaBoundariesDocument(ProjectAreaFieldFormModel projectAreaField) 
        {
            var response = await Mediatr.Send(
                new GetAreaBoundariesDocumentsRequestCommand { 
                    Boundaries = projectAreaField.Boundaries.Where(x => !string.IsNullOrEmpty(x.Source)).Select(x => x.Source ?? string.Empty).ToList(),
                    Excluded = projectAreaField.Excluded.Select(x => x.Source ?? string.Empty).Where(x => x != null).ToList(),
                }
            );

            if (response.Data.IsSuccess) 
            {
                await DownloadFileService.DownloadFile(projectAreaField.FieldName + ".zip", response.Data.Content, FileMaxSizes.MB80, "application/zip");
            }
            else 
            {
                Toaster.Add("Failed to download file. Please, try again later.", Severity.Error);
            }
        }

        /// <summary>
        /// Shared by whole-file downloads. A failed fetch shows an error toast, and nothing is
        /// saved.
        /// </summary>
        private async Task DownloadFile(string filePath, string contentType, string fileName) 
        {
            var response = await Mediatr.Send(new GetFileContentRequestCommand
            {
                Path = filePath,
            });
           
            if (response.Data.IsSuccess)
            {
                await DownloadFileService.DownloadFile(fileName, response.Data.Content, FileMaxSizes.MB40, contentType);
            }
            else 
            {
                Toaster.Add("Failed to download file. Please, try again later.", Severity.Error);
            }
        }

        /// <summary>
        /// Restores the field at index from the stored copy. Example: with two stored fields, index
        /// 1 is rebuilt from stored field 1 in the area's display unit. Index 2 has no stored
        /// field, so the form model is left as is and resetIsChange becomes true.
        /// </summary>
        private async Task OnRevertField(ProjectAreaFieldFormModel projectAreaField, int index)
        {
            bool resetIsChange = false;

            var prevProjectAreaField = ProjectInterestNote.ProjectArea.Fields.ElementAtOrDefault(index);
            
            if (prevProjectAreaField != null)
            {
                projectAreaField = new ProjectAreaFieldFormModel(prevProjectAreaField, ProjectInterestNote.ProjectArea.DisplayUnit);
                projectArea.Fields[index] = projectAreaField;
            }
            else 
            {
                // Flipping the initial false gives true.
                resetIsChange = !resetIsChange;
            }

            if (ProjectAreaBoundariesForm != null)
            {
                // The third argument is true here and false in OnPatchFieldAsync.
                await ProjectAreaBoundariesForm.UpdateField(index, resetIsChange, true);
            }
        }

        /// <summary>
        /// Saves one field. It uploads the field's files, updates the stored copy at index,
        /// recomputes the total area and status, sends the three edits, and restores the file
        /// snapshots if the edits fail.
        /// </summary>
        private async Task OnPatchFieldAsync(ProjectAreaFieldFormModel projectAreaField, int index)
        {
            // Filled by SaveFieldFiles with each uploaded blob version. It is restored in the
            // catch below and deleted at the end.
            List<BrideNex.Shared.Model.BlobVersioned> snapshots = new List<BrideNex.Shared.Model.BlobVersioned>();

            var success = await SaveFieldFiles(projectAreaField, index, snapshots);

            if (success == false)
            {
                // An upload failure returns before any record edit is sent. SaveFieldFiles has
                // already shown the error toast.
                return;
            }

            if (ProjectAreaBoundariesForm != null) 
            {
                await ProjectAreaBoundariesForm.UpdateField(index, false, false);
            }

            // Converted after the uploads, so the entity carries the new Source URIs.
            var fieldToChange = projectAreaField.ToDbEntity();

            bool isNew = false;
            // Example: with two stored fields, index 1 overwrites stored field 1, while index 2 is
            // appended and marks the field as new.
            var existing = ProjectInterestNote.ProjectArea.Fields.ElementAtOrDefault(index);

            if (existing != null)
            {
                ProjectInterestNote.ProjectArea.Fields[index] = fieldToChange;
            }
            else 
            {
                ProjectInterestNote.ProjectArea.Fields.Add(fieldToChange);
                isNew = true;
            }

            // The form is validated after the stored copy changes and before the status is chosen
            // from IsValid.
            await formApplicant.Validate();

            // Sums the form's reported areas. Example: fields of 2.5 and 4 give 6.5, which is
            // written to both the form and the stored copy.
            double totalArea = projectArea.Fields.Sum(f => f.ReportedArea);
            projectArea.TotalArea = totalArea;
            ProjectInterestNote.ProjectArea.TotalArea = totalArea;
            // The section is marked approved only when the whole form validates after this field's
            // change. Otherwise the stored boundaries status is kept.
            ProjectInterestNote.ProjectArea.BoundariesStatus = formApplicant.IsValid ? "approved" : ProjectInterestNote.ProjectArea.BoundariesStatus;
            ProjectInterestNote.ProjectArea.BoundariesUpdatedAt = DateTime.UtcNow.ToUnixTimestamp();
            
            try
            {
                List<Task<DataCommandClientResponse<ApiResponseDto>>> tasks = new List<Task<DataCommandClientResponse<ApiResponseDto>>>();

                // A new field is sent with a null Index. An existing field is sent with its
                // position, so the server replaces that entry.
                tasks.Add(Mediatr.Send(new EditPinRequestCommand
                {
                    Id = ProjectInterestNote.Id,
                    PartitionId = ProjectInterestNote.ProjectId,
                    Data = new KeyValuePair<string, object>("ProjectAreaField", fieldToChange),
                    Section = "projectArea/field",
                    Index = isNew ? null : index,
                }));

                tasks.Add(Mediatr.Send(new EditPinRequestCommand
                {
                    Id = ProjectInterestNote.Id,
                    PartitionId = ProjectInterestNote.ProjectId,
                    Data =new KeyValuePair<string, object>("string", ProjectInterestNote.ProjectArea.BoundariesStatus),
                    Section = "projectArea/boundariesStatus",
                }));

                tasks.Add(Mediatr.Send(new EditPinRequestCommand
                {
                    Id = ProjectInterestNote.Id,
                    PartitionId = ProjectInterestNote.ProjectId,
                    Data = new KeyValuePair<string, object>("long", ProjectInterestNote.ProjectArea.BoundariesUpdatedAt),
                    Section = "projectArea/boundariesUpdatedAt",
                }));

                await Task.WhenAll(tasks);
                
                if (tasks.Any(x => x.Result.Data.IsSuccess == false))
                {
                    throw new Exception("We were unable to process your submission. Please, try later.");
                }

                // Rebuilds the form copy from the stored area after all three edits succeed.
                projectArea = new ProjectAreaFormModel(ProjectInterestNote.ProjectArea);

                // When the whole form is valid, the page is refreshed. Otherwise only this field's
                // success toast is shown and no refresh happens.
                if (formApplicant.IsValid)
                {
                    Toaster.Add("Your changes were submitted.", Severity.Success);
                    RefreshPage.CallRequestRefresh();
                }
                else 
                {
                    Toaster.Add($"You have successfully saved the \"{projectAreaField.FieldName}\" field.", Severity.Success);
                }
            }
            catch (Exception ex)
            {
                 // Puts back the file versions taken during this field's uploads when any edit
                 // fails or throws.
                 await Mediatr.Send(new RestoreSnapshotsRequestCommand { Snapshots = snapshots });
                Console.WriteLine(ex);
                Toaster.Add("We were unable to process your submission. Please, try later.", Severity.Error);
            }

            // Editing is enabled unless the note is approved. The reviewer role is not consulted
            // here.
            isEditable = ProjectInterestNote.Status != "approved";
            // Snapshots are deleted after both success and failure, so a restore can only happen
            // in the catch above.
            await Mediatr.Send(new DeleteSnapshotsRequestCommand { Snapshots = snapshots });
        }

        /// <summary>
        /// Uploads each boundary and then each excluded entry that has a pending SourceFile, sets
        /// its Source to the returned URI, and adds the returned versioned blob to snapshots. It
        /// stops at the first failure with a toast and returns false, and entries already uploaded
        /// keep their new Source. Paths use the Id of projectArea.Fields[index], so index must
        /// point at the same field in projectArea.
        /// </summary>
        private async Task<bool> SaveFieldFiles(ProjectAreaFieldFormModel field, int index, List<BrideNex.Shared.Model.BlobVersioned> snapshots = null)
        {
            if (snapshots == null) 
            {
                snapshots = new List<BrideNex.Shared.Model.BlobVersioned>();
            }

            foreach (var boundaries in field.Boundaries)
            {
                try
                {
                    // Entries without a SourceFile keep their existing Source and are not
                    // uploaded.
                    if (boundaries.SourceFile != null)
                    {
                        string filePath = FilePathConstructor.GetProjectAreaBoundariesPath(ProjectInterestNote.ProjectId, ProjectInterestNote.Id, projectArea.Fields[index].Id, boundaries.SourceFile.Name);
                        var response = await Mediatr.Send(new SaveWithSnapshotRequestCommand { File = boundaries.SourceFile, Path = filePath });
                        
                        if (!response.Data.IsSuccess)
                        {
                            // Turned into the toast and false return by the catch below.
                            throw new Exception(response.Data.Message);
                        }

                        boundaries.Source = response.Data.File.Uri;
                        snapshots.Add(response.Data.File);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    Toaster.Add("Failed to save the boundaries file.", Severity.Error);
                    return false;
                }
            }

            foreach (var boundaries in field.Excluded)
            {
                try
                {
                    if (boundaries.SourceFile != null)
                    {
                        // Excluded files use their own path builder, but the same project, note
                        // and field ids as boundary files.
                        string filePath = FilePathConstructor.GetProjectAreaExcludedBoundariesPath(ProjectInterestNote.ProjectId, ProjectInterestNote.Id, projectArea.Fields[index].Id, boundaries.SourceFile.Name);
                        var response = await Mediatr.Send(new SaveWithSnapshotRequestCommand { File = boundaries.SourceFile, Path = filePath });
                        
                        if (!response.Data.IsSuccess)
                        {
                            throw new Exception(response.Data.Message);
                        }

                        boundaries.Source = response.Data.File.Uri;
                        snapshots.Add(response.Data.File);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    Toaster.Add("Failed to save the boundaries file.", Severity.Error);
                    return false;
                }
            }

            return true;
        }
    }
}
