/*
 * Blazor component, built in code, that shows and edits the ownership data of a project's area:
 * its list of area fields, their reported areas, and the ownership and permission PDFs attached to
 * each field. The parent supplies the stored ProjectInterestNote, and OnParametersSet copies its
 * ProjectArea into an editable form model that the child ProjectAreaOwnershipForm edits and calls
 * back into. Save paths that carry files upload them through SaveFieldFiles, which gathers blob
 * snapshots in a list owned by the caller. They then write four sections of the note (fields,
 * total area, ownership status, update time) through MediatR commands, restoring the snapshots if
 * a write fails.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using System;
using System.Linq;
using Zaldetor.CosmosDB.Extensions;
using Zaldetor.Model.Projects.PIN;
using Zaldetor.Model.Projects;
using BrideNex.Commons.Client.Commands;
using BrideNex.Commons.Client.Forms.Projects.PIN;
using BrideNex.Commons.Client.Forms.Projects.PIN.Model;
using BrideNex.Commons.Client.Input;
using BrideNex.Commons.Client.Shared.Misc;
using BlazorDownloadFile;
using BrideNex.Shared;
using BrideNex.Shared.Model;
using BrideNex.Shared.Constants;
using BrideNex.Shared.Responses;
using BrideNex.Shared.Responses.Base;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using MudBlazor;
using BrideNex.Commons.Client.Services;

namespace BrideNex.Program.Manager.Client.Pages.PIN
{
    /// <summary>
    /// Keeps two copies of the area: ProjectInterestNote.ProjectArea, the stored entity sent to the
    /// database, and projectArea, the form model bound to the form. Full saves copy the form model
    /// over the stored entity, while the patch path writes one field into it.
    /// </summary>
    public class ProjectAreaOwnershipView : ComponentBase
    {
        [Inject]
        private IJSRuntime JsRuntime { get; set; }
        [Inject]
        private ISnackbar Toaster {get; set;}
        [Inject]
        private IRefreshRequestService RefreshPage {get; set; }
        [Inject]
        private IBlazorDownloadFileService DownloadFileService {get; set;}
        [Inject]
        private IMediator Mediatr {get; set;}

        /// <summary>
        /// The stored note whose ProjectArea is read on every parameter set and is replaced or
        /// changed in place by each save path before its values are sent.
        /// </summary>
        [Parameter] public ProjectInterestNote ProjectInterestNote {get; set;} = new();
        [Parameter] public Project Project {get; set;} = new();
        /// <summary>
        /// Compared with the literal "reviewer": that role hides the Save / Approve button and
        /// makes the form read-only. Any other value, empty included, allows editing.
        /// </summary>
        [Parameter] public string PmRole {get; set;} = string.Empty;

        /// <summary>
        /// Its ValidateValue is handed to the MudForm as the per-field validation function.
        /// </summary>
        private ProjectAreaFormModel.ProjectAreaOwnershipFluentValidator projectAreaValidator = new();
        /// <summary>
        /// Replaced by the reference capture in BuildRenderTree with the rendered form. Validate
        /// and IsValid on it decide whether a save approves the section.
        /// </summary>
        private MudForm formApplicant = new();
        /// <summary>
        /// Editable copy of the stored area, rebuilt whenever parameters are set. Edits not yet
        /// copied into ProjectInterestNote are dropped at that point.
        /// </summary>
        private ProjectAreaFormModel projectArea = new();
        /// <summary>
        /// Null until the child form has rendered, so callers check it before asking the child to
        /// redraw a field.
        /// </summary>
        private ProjectAreaOwnershipForm? ProjectAreaOwnershipForm;
        /// <summary>
        /// Passed to the child as IsEditable. OnSave and OnUploadFilesAsync clear it while they
        /// run, and OnParametersSet sets it again from PmRole.
        /// </summary>
        private bool isEditable;

        /// <summary>
        /// Builds the markup by hand: a sticky last-updated stamp, the validated form wrapping the
        /// child ownership form, and, for non-reviewers, the save button. The sequence numbers let
        /// the renderer match elements between renders, so they should stay fixed when markup is
        /// added.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudItem>(0);
            builder.AddAttribute(1, "lg", 12);
            builder.AddAttribute(2, "Class", "updatedate-tr-sticky mb-5");
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(itemBuilder =>
            {
                itemBuilder.OpenComponent<LastUpdatedTime>(4);
                // Reads the update time from the stored entity, not from the form model, so the
                // stamp changes only after a save path sets OwnershipUpdatedAt.
                itemBuilder.AddAttribute(5, "UpdatedAt", ProjectInterestNote.ProjectArea.OwnershipUpdatedAt);
                itemBuilder.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudForm>(6);
            builder.AddAttribute(7, "Model", projectArea);
            // The cast gives MudForm the delegate shape it expects: the model plus the name of the
            // property being checked.
            builder.AddAttribute(8, "Validation", (Func<object, string, Task<IEnumerable<string>>>)projectAreaValidator.ValidateValue);
            builder.AddAttribute(9, "ChildContent", (RenderFragment)(formBuilder =>
            {
                formBuilder.OpenComponent<ProjectAreaOwnershipForm>(10);
                formBuilder.AddAttribute(11, "ProjectAreaFormModelInput", projectArea);
                // Revert and patch receive the field and its index in projectArea.Fields. That
                // index also locates the stored field in ProjectInterestNote.ProjectArea.Fields,
                // so both lists must keep the same order.
                formBuilder.AddAttribute(12, "OnRevertField", (Func<ProjectAreaFieldFormModel, int, Task>)OnRevertField);
                formBuilder.AddAttribute(13, "OnPatchField", (Func<ProjectAreaFieldFormModel, int, Task>)OnPatchFieldAsync);
                formBuilder.AddAttribute(14, "IsEditable", isEditable);
                // The child's callback carries a ProjectAreaFormModel argument, but
                // OnUploadFilesAsync takes none and works on projectArea instead.
                formBuilder.AddAttribute(15, "OnUploadOwnershipDocuments", EventCallback.Factory.Create<ProjectAreaFormModel>(this, (Func<Task>)OnUploadFilesAsync));
                formBuilder.AddAttribute(16, "OnDeleteProjectAreaField", EventCallback.Factory.Create<ProjectAreaFormModel>(this, (Func<ProjectAreaFormModel, Task>)OnDeleteProjectAreaField));
                formBuilder.AddAttribute(17, "OnDownloadProjectAreaOwnershipDocument", EventCallback.Factory.Create<string>(this, (Func<string, Task>)OnDownloadProjectAreaOwnershipDocument));
                formBuilder.AddAttribute(18, "OnDownloadProjectAreaPermissionDocument", EventCallback.Factory.Create<string>(this, (Func<string, Task>)OnDownloadProjectAreaPermissionDocument));
                // Keeps a reference to the child so revert and patch can call its UpdateField
                // after changing a field.
                formBuilder.AddComponentReferenceCapture(19, value => ProjectAreaOwnershipForm = (ProjectAreaOwnershipForm)value);
                formBuilder.CloseComponent();
            }));
            builder.AddComponentReferenceCapture(20, value => formApplicant = (MudForm)value);
            builder.CloseComponent();

            if (PmRole != "reviewer")
            {
                builder.OpenElement(21, "div");
                builder.AddAttribute(22, "class", "mt-10");
                builder.OpenComponent<LoadingButton>(23);
                builder.AddAttribute(24, "ButtonType", ButtonType.Button);
                builder.AddAttribute(25, "Variant", Variant.Filled);
                builder.AddAttribute(26, "Color", Color.Primary);
                // Wrapping OnSave in an EventCallback makes the component rerender once the
                // handler finishes.
                builder.AddAttribute(27, "OnClick", EventCallback.Factory.Create<string>(this, (Func<Task>)OnSave));
                builder.AddAttribute(28, "Text", "Save / Approve");
                builder.AddAttribute(29, "LoadingText", "Saving");
                builder.CloseComponent();
                builder.CloseElement();
            }
        }

        protected override void OnParametersSet()
        {
            // A fresh model built from the stored area, so both lists start with the same fields
            // at the same indexes.
            projectArea = new ProjectAreaFormModel(this.ProjectInterestNote.ProjectArea);
            isEditable = PmRole != "reviewer";
        }

        /// <summary>
        /// Full save: validates every field, uploads each field's pending files, then writes the
        /// whole field list and marks the section approved. If validation fails, nothing is
        /// uploaded or written, the form stays editable, and the final delete receives an empty
        /// list.
        /// </summary>
        private async Task OnSave()
        {
            await JsRuntime.InvokeVoidAsync("ScrollToTop");
            // Collects the snapshots taken by every upload in this save. A failure in a later
            // field or in the database write can then restore all of them.
            List<BlobVersioned> snapshots = new();
            await formApplicant.Validate();

            if (formApplicant.IsValid)
            {
                // Locks the child form while uploads and writes run. On the success path only the
                // refresh unlocks it.
                isEditable = false;
                await JsRuntime.InvokeVoidAsync("ScrollToTop");

                List<ProjectAreaFieldFormModel> fields = new();

                foreach (var field in projectArea.Fields)
                {
                    // Sets the field's blob paths and upload times on success, before the field is
                    // copied into the new list.
                    bool isFilesSaved = await SaveFieldFiles(field, snapshots);

                    if (!isFilesSaved)
                    {
                        // Leaving here skips the database write and the snapshot delete at the end
                        // of this method; the refresh sets the parameters again, which unlocks the form.
                        RefreshPage.CallRequestRefresh();
                        return;
                    }

                    fields.Add(field);
                }

                projectArea.Fields = fields;
                // Example: fields reporting 2.5 and 4 give a TotalArea of 6.5. An empty list gives
                // 0.
                projectArea.TotalArea = projectArea.Fields.Sum(f => f.ReportedArea);

                // Replaces the stored area entity wholesale, so SaveInDatabase sends the full
                // field list rather than one field.
                ProjectInterestNote.ProjectArea = projectArea.ToDbEntity();
                ProjectInterestNote.ProjectArea.OwnershipStatus = "approved";
                ProjectInterestNote.ProjectArea.OwnershipUpdatedAt = DateTime.UtcNow.ToUnixTimestamp();

                // SaveInDatabase catches its own failures, restoring the snapshots and showing an
                // error, so the refresh and the delete below still run.
                await SaveInDatabase(snapshots);
                RefreshPage.CallRequestRefresh();
            }

            // Also runs when validation failed, with an empty list.
            await Mediatr.Send(new DeleteSnapshotsRequestCommand() {
                Snapshots = snapshots
            });
        }

        /// <summary>
        /// Called by the child with a stored blob path. The download name is built from the
        /// project's entity title.
        /// </summary>
        private async Task OnDownloadProjectAreaOwnershipDocument(string filePath)
        {
            await this.DownloadFile(filePath, $"{Project.TitleComponents.Entity} - Project Area Ownership Documents.pdf");
        }

        /// <summary>
        /// Resets a form field to its stored value. Example: with three stored fields, index 1
        /// rebuilds form field 1 from stored field 1 in the stored display unit. Index 3 has no
        /// stored field, so the form model is left alone and the child is told the field is new.
        /// </summary>
        private async Task OnRevertField(ProjectAreaFieldFormModel projectAreaField, int index)
        {
            // ElementAtOrDefault returns null instead of throwing for an index past the end or
            // below zero. That case marks a field added in the form but never saved.
            ProjectAreaField? prevProjectAreaField = ProjectInterestNote.ProjectArea.Fields.ElementAtOrDefault(index);
            var isNew = false;

            if (prevProjectAreaField != null)
            {
                // Reassigning the parameter only changes the local reference. The list slot set
                // next is what the child reads.
                projectAreaField = new ProjectAreaFieldFormModel(prevProjectAreaField, ProjectInterestNote.ProjectArea.DisplayUnit);
                this.projectArea.Fields[index] = projectAreaField;
            }
            else
            {
                // isNew starts as false, so this makes it true.
                isNew = !isNew;
            }
            if (ProjectAreaOwnershipForm != null)
            {
                await ProjectAreaOwnershipForm.UpdateField(index, isNew);
            }
        }

        /// <summary>
        /// Saves one field: uploads its files, writes that field and the derived section values,
        /// and approves the section only if the whole form validates. If an upload fails it returns
        /// at once, because SaveFieldFiles has already restored the snapshots, and no delete is
        /// sent.
        /// </summary>
        private async Task OnPatchFieldAsync(ProjectAreaFieldFormModel projectAreaField, int index)
        {
            List<BlobVersioned> snapshots = new();
            bool isFilesSaved = await SaveFieldFiles(projectAreaField, snapshots);


            if (!isFilesSaved)
            {
                return;
            }

            if(ProjectAreaOwnershipForm !=null)
            {
                // Passes false for isNew here, before the stored list is checked.
                await ProjectAreaOwnershipForm.UpdateField(index, false);
            }

            // Converted once. This same object is placed in the stored list and sent in the write,
            // so the catch can remove it by reference.
            ProjectAreaField fieldToChange = projectAreaField.ToDbEntity();
            var isNew = false;
            // Example: with two stored fields, index 2 returns null, so the field is appended and
            // sent with a null Index. Index 1 replaces stored field 1 and is sent with Index 1.
            ProjectAreaField? prevProjectAreaField = ProjectInterestNote.ProjectArea.Fields.ElementAtOrDefault(index);

            if (prevProjectAreaField != null)
            {
                ProjectInterestNote.ProjectArea.Fields[index] = fieldToChange;
            }
            else
            {
                ProjectInterestNote.ProjectArea.Fields.Add(fieldToChange);
                isNew=true;
            }

            // Validates the whole form, not just this field. The result picks both the status and
            // the message shown.
            await formApplicant.Validate();

            // The total comes from the form model, so it counts fields edited in the form but not
            // yet saved.
            double totalArea = projectArea.Fields.Sum(f => f.ReportedArea);
            projectArea.TotalArea = totalArea;
            ProjectInterestNote.ProjectArea.TotalArea = totalArea;
            // An invalid form keeps the previous status rather than resetting it.
            ProjectInterestNote.ProjectArea.OwnershipStatus = formApplicant.IsValid
                ? "approved"
                : ProjectInterestNote.ProjectArea.OwnershipStatus;
            ProjectInterestNote.ProjectArea.OwnershipUpdatedAt = DateTime.UtcNow.ToUnixTimestamp();

            try
            {
                // The four section writes are sent together with no order between them. If any one
                // fails, the catch restores the uploaded files and the stored list held here; writes
                // that went through are not reverted here.
                List<Task<DataCommandClientResponse<ApiResponseDto>>> tasks = new();
                tasks.Add(Mediatr.Send(new EditPinRequestCommand() {
                        Id=ProjectInterestNote.Id,
                        PartitionId=ProjectInterestNote.ProjectId,
                        Data = new KeyValuePair<string, object>("ProjectAreaField", fieldToChange),
                        Section = $"projectArea/fields",
                        Index=isNew?null:index
                    }));
                tasks.Add(Mediatr.Send(new EditPinRequestCommand() {
                        Id=ProjectInterestNote.Id,
                        PartitionId=ProjectInterestNote.ProjectId,
                        Data = new KeyValuePair<string, object>("double", ProjectInterestNote.ProjectArea.TotalArea),
                        Section = $"projectArea/totalArea"
                    }));
                tasks.Add(Mediatr.Send(new EditPinRequestCommand() {
                        Id=ProjectInterestNote.Id,
                        PartitionId=ProjectInterestNote.ProjectId,
                        Data = new KeyValuePair<string, object>("string", ProjectInterestNote.ProjectArea.OwnershipStatus!),
                        Section = $"projectArea/ownershipStatus"
                    }));
                tasks.Add(Mediatr.Send(new EditPinRequestCommand() {
                        Id=ProjectInterestNote.Id,
                        PartitionId=ProjectInterestNote.ProjectId,
                        Data = new KeyValuePair<string, object>("long", ProjectInterestNote.ProjectArea.OwnershipUpdatedAt),
                        Section = $"projectArea/ownershipUpdatedAt"
                    }));

                await Task.WhenAll(tasks);

                // Task.WhenAll throws if any send faulted. A send that completed with IsSuccess
                // false is turned into an exception here, so both cases reach the same catch.
                if (tasks.Any(x => !x.Result.Data.IsSuccess))
                {
                    throw new Exception("We were unable to process your submission. Please, try later.");
                }

                // IsValid still holds the result of the Validate call above.
                if(formApplicant.IsValid) {
                    // Save and approve
                    Toaster.Add("Section was approved.", MudBlazor.Severity.Success);

                    // Refreshes only on approval. A plain field save keeps the current form model
                    // and its other pending edits.
                    RefreshPage.CallRequestRefresh();
                } else {
                    Toaster.Add($"You have successfully saved the \"{projectAreaField.FieldName}\" field.", MudBlazor.Severity.Success);
                }
            }
            catch (Exception ex)
            {
                // Returns the blobs uploaded for this field to their snapshot state.
                await Mediatr.Send(new RestoreSnapshotsRequestCommand() {
                    Snapshots = snapshots
                });
                // Undoes only the change to the stored list. The total, status and timestamp set
                // above stay as they are.
                if (isNew)
                {
                    ProjectInterestNote.ProjectArea.Fields.Remove(fieldToChange);
                }
                else
                {
                    // prevProjectAreaField is non-null here, because isNew stays false only when a
                    // stored field was found.
                    ProjectInterestNote.ProjectArea.Fields[index] = prevProjectAreaField!;
                }
                Console.WriteLine(ex);
                Toaster.Add("We were unable to process your submission. Please, try later.", MudBlazor.Severity.Error);
            }

            // Runs after both a successful and a failed write.
            await Mediatr.Send(new DeleteSnapshotsRequestCommand() {
                Snapshots = snapshots
            });
        }

        /// <summary>
        /// Same as the ownership download, with a different file name.
        /// </summary>
        private async Task OnDownloadProjectAreaPermissionDocument(string filePath)
        {
            await this.DownloadFile(filePath, $"{Project.TitleComponents.Entity} - Project Area Usage Permission Documents.pdf");
        }

        /// <summary>
        /// Uploads the pending ownership or permission files of every field and saves the whole
        /// section as approved, without validating the form. Fields with no pending file are kept
        /// unchanged.
        /// </summary>
        private async Task OnUploadFilesAsync()
        {
            List<BlobVersioned> snapshots = new();

            isEditable = false;
            await JsRuntime.InvokeVoidAsync("ScrollToTop");

            List<ProjectAreaFieldFormModel> fields = new();

            foreach (var field in projectArea.Fields)
            {
                if (field.OwnershipDocumentsFile != null)
                {
                    bool isFilesSaved = await SaveFieldFiles(field, snapshots);

                    if (!isFilesSaved)
                    {
                        // Leaving here skips the database write and the snapshot delete below; the
                        // refresh sets the parameters again, which unlocks the form.
                        RefreshPage.CallRequestRefresh();
                        return;
                    }
                }
                else if (field.PermissionDocumentsFile != null)
                {
                    // Reached only without a pending ownership file: SaveFieldFiles uploads both
                    // pending files of a field, so it is called once.
                    bool isFilesSaved = await SaveFieldFiles(field, snapshots);

                    if (!isFilesSaved)
                    {
                        RefreshPage.CallRequestRefresh();
                        return;
                    }
                }

                // Every field is kept, with or without files, so the list keeps its order and
                // indexes.
                fields.Add(field);
            }

            projectArea.Fields = fields;
            projectArea.TotalArea = projectArea.Fields.Sum(f => f.ReportedArea);

            // As in OnSave, the stored area is replaced wholesale and the section is marked
            // approved.
            ProjectInterestNote.ProjectArea = projectArea.ToDbEntity();
            ProjectInterestNote.ProjectArea.OwnershipStatus = "approved";
            ProjectInterestNote.ProjectArea.OwnershipUpdatedAt = DateTime.UtcNow.ToUnixTimestamp();

            await SaveInDatabase(snapshots);
            RefreshPage.CallRequestRefresh();

            await Mediatr.Send(new DeleteSnapshotsRequestCommand() {
                Snapshots = snapshots
            });
        }

        /// <summary>
        /// Shared by OnSave and OnUploadFilesAsync. Writes the field list, total area, ownership
        /// status and update time from ProjectInterestNote.ProjectArea as four concurrent commands.
        /// It never throws: on any failure it restores the given snapshots and shows an error, and
        /// on success it shows the approval message.
        /// </summary>
        private async Task SaveInDatabase(List<BlobVersioned> snapshots)
        {
            try
            {
                List<Task<DataCommandClientResponse<ApiResponseDto>>> tasks = new();
                // The field list is sent as one value under the type name "List" with
                // IsResetProjectContract set, a flag the single-field patch does not set.
                tasks.Add(Mediatr.Send(new EditPinRequestCommand() {
                        Id=ProjectInterestNote.Id,
                        PartitionId=ProjectInterestNote.ProjectId,
                        Data = new KeyValuePair<string, object>("List", ProjectInterestNote.ProjectArea.Fields),
                        Section = $"projectArea/fields",
                        IsResetProjectContract = true,
                    }));
                tasks.Add(Mediatr.Send(new EditPinRequestCommand() {
                        Id=ProjectInterestNote.Id,
                        PartitionId=ProjectInterestNote.ProjectId,
                        Data = new KeyValuePair<string, object>("double", ProjectInterestNote.ProjectArea.TotalArea),
                        Section = $"projectArea/totalArea"
                    }));
                tasks.Add(Mediatr.Send(new EditPinRequestCommand() {
                        Id=ProjectInterestNote.Id,
                        PartitionId=ProjectInterestNote.ProjectId,
                        Data = new KeyValuePair<string, object>("string", ProjectInterestNote.ProjectArea.OwnershipStatus!),
                        Section = $"projectArea/ownershipStatus"
                    }));
                tasks.Add(Mediatr.Send(new EditPinRequestCommand() {
                        Id=ProjectInterestNote.Id,
                        PartitionId=ProjectInterestNote.ProjectId,
                        Data = new KeyValuePair<string, object>("long", ProjectInterestNote.ProjectArea.OwnershipUpdatedAt),
                        Section = $"projectArea/ownershipUpdatedAt"
                    }));

                await Task.WhenAll(tasks);

                if (tasks.Any(x => !x.Result.Data.IsSuccess))
                {
                    throw new Exception("We were unable to process your submission. Please, try later.");
                }
                Toaster.Add("Section was approved.", MudBlazor.Severity.Success);
            }
            catch (Exception ex)
            {
                await Mediatr.Send(new RestoreSnapshotsRequestCommand() {
                    Snapshots = snapshots
                });
                Console.WriteLine(ex);
                Toaster.Add("We were unable to process your submission. Please, try later.", MudBlazor.Severity.Error);
            }
        }

        /// <summary>
        /// Called by the child with the form model to keep. Recomputes its total, replaces the
        /// stored area with it, and writes it as approved. No files are involved, so a failed write
        /// restores no snapshots, and the page refreshes whatever the outcome.
        /// </summary>
        private async Task OnDeleteProjectAreaField(ProjectAreaFormModel projectAreaModel)
        {
            projectAreaModel.TotalArea = projectAreaModel.Fields.Sum(f => f.ReportedArea);
            ProjectInterestNote.ProjectArea = projectAreaModel.ToDbEntity();
            ProjectInterestNote.ProjectArea.OwnershipStatus = "approved";
            ProjectInterestNote.ProjectArea.OwnershipUpdatedAt = DateTime.UtcNow.ToUnixTimestamp();

            try
            {
                List<Task<DataCommandClientResponse<ApiResponseDto>>> tasks = new();
                tasks.Add(Mediatr.Send(new EditPinRequestCommand() {
                        Id=ProjectInterestNote.Id,
                        PartitionId=ProjectInterestNote.ProjectId,
                        Data = new KeyValuePair<string, object>("List", ProjectInterestNote.ProjectArea.Fields),
                        Section = $"projectArea/fields",
                        IsResetProjectContract = true,
                    }));
                tasks.Add(Mediatr.Send(new EditPinRequestCommand() {
                        Id=ProjectInterestNote.Id,
                        PartitionId=ProjectInterestNote.ProjectId,
                        Data = new KeyValuePair<string, object>("double", ProjectInterestNote.ProjectArea.TotalArea),
                        Section = $"projectArea/totalArea"
                    }));
                tasks.Add(Mediatr.Send(new EditPinRequestCommand() {
                        Id=ProjectInterestNote.Id,
                        PartitionId=ProjectInterestNote.ProjectId,
                        Data = new KeyValuePair<string, object>("string", ProjectInterestNote.ProjectArea.OwnershipStatus!),
                        Section = $"projectArea/ownershipStatus"
                    }));
                tasks.Add(Mediatr.Send(new EditPinRequestCommand() {
                        Id=ProjectInterestNote.Id,
                        PartitionId=ProjectInterestNote.ProjectId,
                        Data = new KeyValuePair<string, object>("long", ProjectInterestNote.ProjectArea.OwnershipUpdatedAt),
                        Section = $"projectArea/ownershipUpdatedAt"
                    }));

                await Task.WhenAll(tasks);

                if (tasks.Any(x => !x.Result.Data.IsSuccess))
                {
                    throw new Exception("We were unable to process your submission. Please, try later.");
                }

                Toaster.Add("Section was approved.", MudBlazor.Severity.Success);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                Toaster.Add("We were unable to process your submission. Please, try later.", MudBlazor.Severity.Error);
            }

            // Runs after success and failure alike.
            RefreshPage.CallRequestRefresh();
        }

        /// <summary>
        /// Fetches the blob at filePath and, if the fetch succeeded, hands its content to the
        /// browser download service as a PDF named fileName, along with the size limit constant.
        /// Otherwise it shows an error.
        /// </summary>
        private async Task DownloadFile(string filePath, string fileName)
        {
            var response = await Mediatr.Send(new GetFileContentRequestCommand() {
                    Path = filePath
                }
            );

            if (response.Data.IsSuccess)
            {
                await this.DownloadFileService.DownloadFile(fileName, response.Data.Content, FileMaxSizes.MB40, "application/pdf");
                this.StateHasChanged();
            }
            else
            {
                Toaster.Add("Failed to download file. Please, try again later.", MudBlazor.Severity.Error);
            }
        }

        /// <summary>
        /// Uploads a field's pending ownership file, then its pending permission file, each through
        /// a snapshot-taking save, and records each new blob in snapshots. Returns true when every
        /// pending file was saved or none was pending. On the first failure it restores the whole
        /// list, shows an error and returns false, and callers then stop without writing to the
        /// database.
        /// </summary>
        private async Task<bool> SaveFieldFiles(ProjectAreaFieldFormModel field, List<BlobVersioned>? snapshots = null)
        {
            // A caller that passes no list gets a private one, so that caller cannot later restore
            // or delete the snapshots taken here.
            snapshots ??= new List<BlobVersioned>();

            if (field.OwnershipDocumentsFile != null)
            {
                try
                {
                    // The destination path is built from the project, note and field ids.
                    var ownershipFileDestination = FilePathConstructor.GetProjectAreaOwnershipDocumentsPath(ProjectInterestNote.ProjectId, ProjectInterestNote.Id, field.Id);
                    var response = await Mediatr.Send(new SaveWithSnapshotRequestCommand() {
                        File = field.OwnershipDocumentsFile,
                        Path = ownershipFileDestination
                    });

                    if (!response.Data.IsSuccess)
                    {
                        // A reported failure is thrown so it reaches the same catch as an
                        // exception from the send.
                        throw new Exception(response.Data.Message);
                    }

                    field.OwnershipDocumentsFilePath = response.Data.File.Uri;
                    // Added only after success, so a failed upload adds nothing to the list for
                    // itself.
                    snapshots.Add(response.Data.File);
                    field.OwnershipDocumentUploadedAt = DateTime.UtcNow.ToUnixTimestamp();
                }
                catch (Exception ex)
                {
                    // Restores every snapshot in the shared list, as a failed permission upload does.
                    await Mediatr.Send(new RestoreSnapshotsRequestCommand() {
                        Snapshots = snapshots
                    });
                    Console.WriteLine(ex.Message);
                    Toaster.Add("Failed to save the ownership document.", MudBlazor.Severity.Error);

                    return false;
                }
            }

            // Reached after a successful ownership upload, or when none was pending.
            if (field.PermissionDocumentsFile != null)
            {
                try
                {
                    var permissionFileDestination = FilePathConstructor.GetProjectAreaPermissionDocumentsPath(ProjectInterestNote.ProjectId, ProjectInterestNote.Id, field.Id);
                    var response = await Mediatr.Send(new SaveWithSnapshotRequestCommand() {
                        File = field.PermissionDocumentsFile,
                        Path = permissionFileDestination
                    });

                    if (!response.Data.IsSuccess)
                    {
                        throw new Exception(response.Data.Message);
                    }

                    field.PermissionDocumentsFilePath= response.Data.File.Uri;
                    snapshots.Add(response.Data.File);
                    field.PermissionDocumentUploadedAt = DateTime.UtcNow.ToUnixTimestamp();
                }
                catch (Exception ex)
                {

                    // The list can hold the ownership upload just made for this field, as well as
                    // uploads of earlier fields in the same save.
                    await Mediatr.Send(new RestoreSnapshotsRequestCommand() {
                        Snapshots = snapshots
                    });
                    Console.WriteLine(ex.Message);
                    Toaster.Add("Failed to save the permission document.", MudBlazor.Severity.Error);

                    return false;
                }
            }

            return true;
        }
    }
}
