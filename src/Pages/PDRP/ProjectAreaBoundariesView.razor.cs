/*
 * Shows and saves the boundaries part of a design review plan's project area. It renders a
 * last-updated banner, a status box, a validated MudForm wrapping a ProjectAreaBoundariesForm, and
 * a Save button whose presence depends on PmRole. The local model projectArea is rebuilt from
 * ProjectDesignReviewPlan.ProjectArea when parameters are set and is edited by the child form.
 * Three paths copy it back into the plan and send parallel EditPdrpRequestCommand writes, one per
 * section: deleting a field, saving the whole form, and patching one field. Any unsuccessful
 * response counts as failure. Saving and patching upload new files through SaveFieldFiles first,
 * which collects blob snapshots that the caller restores on failure and deletes at the end.
 */
using BlazorDownloadFile;
using Zaldetor.CosmosDB.Extensions;
using Zaldetor.Model.Projects;
using Zaldetor.Model.Projects.PDRP;
using BrideNex.Commons.Client.Commands;
using BrideNex.Commons.Client.Forms.Projects.InfoBoxes;
using BrideNex.Commons.Client.Forms.Projects.PIN;
using BrideNex.Commons.Client.Forms.Projects.PIN.Model;
using BrideNex.Commons.Client.Input;
using BrideNex.Commons.Client.Services;
using BrideNex.Commons.Client.Shared.Misc;
using BrideNex.Commons.Client.Shared.Projects;
using BrideNex.Shared;
using BrideNex.Shared.Constants;
using BrideNex.Shared.Model;
using BrideNex.Shared.Responses;
using BrideNex.Shared.Responses.Base;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using MudBlazor;

namespace BrideNex.Program.Manager.Client.Pages.PDRP;

/// <summary>
/// The plan, project, mediator and change-record helper used below come from BasePDRPChangeRecord,
/// since this class declares none of them.
/// </summary>
public class ProjectAreaBoundariesView : BasePDRPChangeRecord
{
    [Inject] private IJSRuntime JsRuntime { get; set; } = null!;

    [Inject] private ISnackbar Toaster { get; set; } = null!;

    [Inject] private IRefreshRequestService RefreshPage { get; set; } = null!;

    [Inject] private IBlazorDownloadFileService DownloadFileService { get; set; } = null!;

    /// <summary>
    /// Only the exact value "reviewer" makes the form read-only and hides Save; any other value,
    /// including the empty default, allows editing.
    /// </summary>
    [Parameter] public string PmRole { get; set; } = string.Empty;

    /// <summary>
    /// Replaced by the MudForm reference captured on render, so Validate and IsValid in the save
    /// and patch paths act on the rendered form, not this initial instance.
    /// </summary>
    private MudForm formApplicant = new();

    /// <summary>
    /// Its ValidateValue is handed to MudForm as the per-field validation delegate.
    /// </summary>
    private ProjectAreaFormModel.ProjectAreaBoundariesFluentValidator projectAreaValidator = new();
    /// <summary>
    /// Local working copy of the plan's area. It is reassigned in OnParametersSet and after a
    /// successful patch, so unsaved edits are dropped whenever either runs.
    /// </summary>
    private ProjectAreaFormModel projectArea = new();

    /// <summary>
    /// Captured child reference used for UpdateField and ResetSave; every use is null-checked
    /// because it is only set once the child has rendered.
    /// </summary>
    private ProjectAreaBoundariesForm ProjectAreaBoundariesForm = null!;

    /// <summary>
    /// Passed to the child as IsEditable. It is set false while a save runs, then recomputed from
    /// the plan's Status rather than from PmRole.
    /// </summary>
    private bool isEditable;
    /// <summary>
    /// Only set in OnParametersSet, so the Save button does not follow later changes to isEditable.
    /// </summary>
    private bool canSave;

    /// <summary>
    /// Hand-built render tree. Sequence numbers must stay fixed and unique for each position so
    /// Blazor's diffing matches frames between renders, so new attributes need fresh numbers.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudItem>(0);
        builder.AddAttribute(1, "lg", 12);
        builder.AddAttribute(2, "Class", "updatedate-tr-sticky mb-5");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(itemBuilder =>
        {
            itemBuilder.OpenComponent<LastUpdatedTime>(4);
            itemBuilder.AddAttribute(5, "UpdatedAt", ProjectDesignReviewPlan.ProjectArea.BoundariesUpdatedAt);
            itemBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<PMSectionStatusInfoBox>(7);
        // The status box is always given IsEditable true, whatever PmRole is.
        builder.AddAttribute(8, "IsEditable", true);
        builder.AddAttribute(9, "Status", ProjectDesignReviewPlan.ProjectArea.BoundariesStatus);
        builder.CloseComponent();

        builder.OpenComponent<MudForm>(11);
        builder.AddAttribute(12, "Model", projectArea);
        // The cast selects the Func form of MudForm's Validation parameter, which calls the
        // validator for each field value.
        builder.AddAttribute(13, "Validation", (Func<object, string, Task<IEnumerable<string>>>)projectAreaValidator.ValidateValue);
        builder.AddAttribute(14, "ChildContent", (RenderFragment)(formBuilder =>
        {
            formBuilder.OpenComponent<ProjectAreaBoundariesForm>(15);
            formBuilder.AddAttribute(16, "ProjectAreaFormModelInput", projectArea);
            // These two callbacks are plain Func delegates, not EventCallback, so invoking them
            // from the child does not by itself re-render this component.
            formBuilder.AddAttribute(17, "OnRevertField", new Func<ProjectAreaFieldFormModel, int, Task>(OnRevertField));
            formBuilder.AddAttribute(18, "OnPatchField", new Func<ProjectAreaFieldFormModel, int, Task>(OnPatchFieldAsync));
            formBuilder.AddAttribute(19, "IsEditable", isEditable);
            formBuilder.AddAttribute(20, "IsEditableBoundaries", true);
            // The child raises one tuple of model and field id, which is unpacked into the two
            // arguments of the delete handler.
            formBuilder.AddAttribute(21, "OnDeleteProjectAreaField",
                EventCallback.Factory.Create<(ProjectAreaFormModel, string)>(this, e => OnDeleteProjectAreaField(e.Item1, e.Item2)));
            formBuilder.AddAttribute(22, "OnDownloadBoundariesFile",
                EventCallback.Factory.Create(this, OnDownloadBoundariesFile));
            // Both download attributes route to the same handler, which zips the field's boundary
            // and excluded sources together.
            formBuilder.AddAttribute(23, "OnDownloadProjectAreaExludedBoundariesDocument",
                EventCallback.Factory.Create<ProjectAreaFieldFormModel>(this, OnDownloadProjectAreaBoundariesDocument));
            formBuilder.AddAttribute(24, "OnDownloadProjectAreaBoundariesDocument",
                EventCallback.Factory.Create<ProjectAreaFieldFormModel>(this, OnDownloadProjectAreaBoundariesDocument));
            formBuilder.AddComponentReferenceCapture(25, value => ProjectAreaBoundariesForm = (ProjectAreaBoundariesForm)value);
            formBuilder.CloseComponent();
        }));
        // Captured here so formApplicant refers to the rendered form used by validation.
        builder.AddComponentReferenceCapture(26, value => formApplicant = (MudForm)value);
        builder.CloseComponent();

        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "class", "mt-10");
        if (canSave)
        {
            builder.OpenComponent<LoadingButton>(30);
            builder.AddAttribute(31, "ButtonType", ButtonType.Button);
            builder.AddAttribute(32, "Variant", Variant.Filled);
            builder.AddAttribute(33, "Color", Color.Primary);
            // The EventCallback takes a string, but OnSave has no parameter, so the value passed
            // by the button is ignored.
            builder.AddAttribute(34, "OnClick", EventCallback.Factory.Create<string>(this, OnSave));
            builder.AddAttribute(35, "Text", "Save");
            builder.AddAttribute(36, "LoadingText", "Saving");
            builder.CloseComponent();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Runs on first render and each time the parent sets parameters. It rebuilds the model from
    /// the stored plan and derives edit rights from the role.
    /// </summary>
    protected override void OnParametersSet()
    {
        projectArea = new ProjectAreaFormModel(ProjectDesignReviewPlan.ProjectArea);

        // For example, "reviewer" gives false and "" gives true; canSave copies the same value.
        isEditable = PmRole != "reviewer";
        canSave = isEditable;
    }

    /// <summary>
    /// The child calls this with a model that no longer holds the removed field. The whole field
    /// list is written so the stored list matches the model, and the status becomes "approved"
    /// without validating the form.
    /// </summary>
    private async Task OnDeleteProjectAreaField(ProjectAreaFormModel projectAreaModel, string fieldId)
    {
        // The change diff compares the new model with the stored area, so it must run before the
        // plan's area is overwritten below.
        var properties = ProjectAreaFormModel.GetChangerHistoryProjectAreaBoundaries("ProjectArea", projectAreaModel, ProjectDesignReviewPlan.ProjectArea);

        // Found before the plan's area is replaced, since afterwards the deleted field is no
        // longer in the stored list. Its boundary and excluded blobs are deleted.
        var fieldToDelete = ProjectDesignReviewPlan.ProjectArea.Fields.FirstOrDefault(x => x.Id == fieldId);

        ProjectDesignReviewPlan.ProjectArea = projectAreaModel.ToDbEntity();

        // Set before the writes so the status and timestamp sections send these new values.
        ProjectDesignReviewPlan.ProjectArea.BoundariesStatus = "approved";
        ProjectDesignReviewPlan.ProjectArea.BoundariesUpdatedAt = DateTime.UtcNow.ToUnixTimestamp();

        try
        {
            var tasks = new List<Task<DataCommandClientResponse<ApiResponseDto>>>();

            if (fieldToDelete != null)
            {
                // Blob deletion is sent alongside the section writes; a later write failure does
                // not bring the deleted blobs back.
                tasks.Add(Mediatr.Send(new DeleteBlobsRequestCommand()
                {
                    Blobs = fieldToDelete.Boundaries.Concat(fieldToDelete.Excluded).Select(x => x.Source).ToList()
                }));
            }

            tasks.Add(Mediatr.Send(new EditPdrpRequestCommand
            {
                Id = ProjectDesignReviewPlan.Id,
                PartitionId = ProjectDesignReviewPlan.ProjectPeriodId,
                Data = new KeyValuePair<string, object>("List", ProjectDesignReviewPlan.ProjectArea.Fields),
                Section = "projectArea/fields"
            }));

            tasks.Add(Mediatr.Send(new EditPdrpRequestCommand
            {
                Id = ProjectDesignReviewPlan.Id,
                PartitionId = ProjectDesignReviewPlan.ProjectPeriodId,
                Data = new KeyValuePair<string, object>("string", ProjectDesignReviewPlan.ProjectArea.BoundariesStatus),
                Section = "projectArea/boundariesStatus"
            }));

            tasks.Add(Mediatr.Send(new EditPdrpRequestCommand
            {
                Id = ProjectDesignReviewPlan.Id,
                PartitionId = ProjectDesignReviewPlan.ProjectPeriodId,
                Data = new KeyValuePair<string, object>("long", ProjectDesignReviewPlan.ProjectArea.BoundariesUpdatedAt),
                Section = "projectArea/boundariesUpdatedAt"
            }));

            // WhenAll throws if any send faults. Otherwise each response is checked below, and one
            // unsuccessful result goes to the catch.
            await Task.WhenAll(tasks);

            if (tasks.Any(x => !x.Result.Data.IsSuccess))
            {
                throw new Exception("We were unable to process your submission. Please, try later.");
            }

            // The change record is created only after every request has reported success.
            CreatePDRPChangeRecord(properties, "Project Area Boundaries", true);

            Toaster.Add("Your updates were saved.", Severity.Success);
        }
        catch (Exception ex)
        {
            // On failure the in-memory plan already holds the new area; the refresh below still
            // runs.
            Console.WriteLine(ex);
            Toaster.Add("The server was unable to process this request. Please, try later.", Severity.Error);
        }

        // Runs on success and failure alike.
        RefreshPage.CallRequestRefresh();
    }

    /// <summary>
    /// Saves the whole form. Invalid forms save nothing. Files for every field are uploaded first,
    /// one field at a time, and the first failed upload stops the save and puts back the files
    /// uploaded before it.
    /// </summary>
    private async Task OnSave()
    {
        await formApplicant.Validate();

        if (formApplicant.IsValid)
        {
            // Locks the child form during the uploads and writes that follow.
            isEditable = false;

            // Calls a page JavaScript function named ScrollToTop; it must exist, or this call
            // throws before anything is saved.
            await JsRuntime.InvokeVoidAsync("ScrollToTop");

            // Snapshots of the uploaded blobs, restored if a later upload or a write fails and
            // deleted at the end either way.
            var snapshots = new List<BlobVersioned>();

            // index and i start at 0 and advance together, so they are always equal. index becomes
            // the folder segment of each upload path for that field.
            for (int index = 0, i = 0; i < projectArea.Fields.Count; index++, i++)
            {
                // A failure here means some earlier fields' files may already be uploaded; their
                // snapshots are restored and then deleted before returning.
                if (!await SaveFieldFiles(projectArea.Fields[i], index, snapshots))
                {
                    await Mediatr.Send(new RestoreSnapshotsRequestCommand() { Snapshots = snapshots });
                    await Mediatr.Send(new DeleteSnapshotsRequestCommand() { Snapshots = snapshots });
                    isEditable = ProjectDesignReviewPlan.Status != "approved";
                    return;
                }
            }

            // Computed before the plan's area is replaced, for the same reason as in the delete
            // path.
            var properties = ProjectAreaFormModel.GetChangerHistoryProjectAreaBoundaries("ProjectArea", projectArea, ProjectDesignReviewPlan.ProjectArea);

            // ToDbEntity carries the Source URIs that SaveFieldFiles wrote into the model, so the
            // stored fields point at the new blobs.
            ProjectDesignReviewPlan.ProjectArea = projectArea.ToDbEntity();
            ProjectDesignReviewPlan.ProjectArea.BoundariesStatus = "approved";
            ProjectDesignReviewPlan.ProjectArea.BoundariesUpdatedAt = DateTime.UtcNow.ToUnixTimestamp();

            try
            {
                var tasks = new List<Task<DataCommandClientResponse<ApiResponseDto>>>();

                // The same three section writes as in the delete path, sent in parallel; the catch
                // restores the blob snapshots whichever write failed.
                tasks.Add(Mediatr.Send(new EditPdrpRequestCommand
                {
                    Id = ProjectDesignReviewPlan.Id,
                    PartitionId = ProjectDesignReviewPlan.ProjectPeriodId,
                    Data = new KeyValuePair<string, object>("List", ProjectDesignReviewPlan.ProjectArea.Fields),
                    Section = "projectArea/fields"
                }));

                tasks.Add(Mediatr.Send(new EditPdrpRequestCommand
                {
                    Id = ProjectDesignReviewPlan.Id,
                    PartitionId = ProjectDesignReviewPlan.ProjectPeriodId,
                    Data = new KeyValuePair<string, object>("string", ProjectDesignReviewPlan.ProjectArea.BoundariesStatus),
                    Section = "projectArea/boundariesStatus"
                }));

                tasks.Add(Mediatr.Send(new EditPdrpRequestCommand
                {
                    Id = ProjectDesignReviewPlan.Id,
                    PartitionId = ProjectDesignReviewPlan.ProjectPeriodId,
                    Data = new KeyValuePair<string, object>("long", ProjectDesignReviewPlan.ProjectArea.BoundariesUpdatedAt),
                    Section = "projectArea/boundariesUpdatedAt"
                }));

                await Task.WhenAll(tasks);

                if (tasks.Any(x => !x.Result.Data.IsSuccess))
                {
                    throw new Exception("We were unable to process your submission. Please, try later.");
                }

                CreatePDRPChangeRecord(properties, "Project Area Boundaries", true);

                Toaster.Add("Your updates were saved.", Severity.Success);

                // Only reached when every write succeeded, so the child's save state is reset only
                // on success.
                ProjectAreaBoundariesForm?.ResetSave();
            }
            catch (Exception exception)
            {
                // Only restored here. The delete below runs on both outcomes, after this restore.
                await Mediatr.Send(new RestoreSnapshotsRequestCommand() { Snapshots = snapshots });
                Console.WriteLine(exception);
                Toaster.Add("The server was unable to process this request. Please, try later.", Severity.Error);
            }

            // For example, a plan whose Status is "approved" leaves the form locked after the
            // save.
            isEditable = ProjectDesignReviewPlan.Status != "approved";

            await Mediatr.Send(new DeleteSnapshotsRequestCommand() { Snapshots = snapshots });

            RefreshPage.CallRequestRefresh();
        }
        else
        {
            // An invalid form uploads and writes nothing, and isEditable is left as it was.
            Toaster.Add("Failed to save form. Please ensure area information for all farms and fields is complete.", Severity.Error);
        }
    }

    private async Task OnDownloadBoundariesFile()
    {
        // For example, an entity of "North" downloads as "North - Application Form
        // Boundaries.zip", capped at 40 MB.
        await DownloadFile(projectArea.BoundariesFilePath, "application/zip", Project.TitleComponents.Entity + " - Application Form Boundaries.zip");
    }

    private async Task OnDownloadProjectAreaBoundariesDocument(ProjectAreaFieldFormModel projectAreaField)
    {
        // Null sources are dropped by the filter; empty ones pass through as empty strings.
        var response = await Mediatr.Send(new GetAreaBoundariesDocumentsRequestCommand()
        {
            Boundaries = projectAreaField.Boundaries.Where(x => x.Source != null).Select(x => !string.IsNullOrEmpty(x.Source) ? x.Source : string.Empty).ToList(),
            Excluded = projectAreaField.Excluded.Where(x => x.Source != null).Select(x => !string.IsNullOrEmpty(x.Source) ? x.Source : string.Empty).ToList()
        });

        if (response.Data.IsSuccess)
        {
            // The zip is named after the field and capped at 80 MB, twice the single-file limit
            // used below.
            await DownloadFileService.DownloadFile(projectAreaField.FieldName + ".zip", response.Data.Content, FileMaxSizes.MB80, "application/zip");
        }
        else
        {
            Toaster.Add("Failed to download ZIP file. Please, try again later.", Severity.Error);
        }
    }
    /// <summary>
    /// Shared downloader: it fetches content by stored path and shows an error toast instead of
    /// throwing when the response is unsuccessful.
    /// </summary>
    private async Task DownloadFile(string filePath, string contentType, string fileName)
    {
        var response = await Mediatr.Send(new GetFileContentRequestCommand
        {
            Path = filePath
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
    /// Throws away local edits to one field by reloading it from the stored plan. A field that was
    /// never stored has nothing to reload, so the child is told through the updateChildren flag.
    /// </summary>
    private async Task OnRevertField(ProjectAreaFieldFormModel projectAreaField, int index)
    {
        var updateChildren = false;

        var field = ProjectDesignReviewPlan.ProjectArea.Fields.ElementAtOrDefault(index);

        if (field != null)
        {
            // Reassigning the parameter only changes the local variable; the model list entry
            // below is what the child sees.
            projectAreaField = new ProjectAreaFieldFormModel(field, ProjectDesignReviewPlan.ProjectArea.DisplayUnit);

            projectArea.Fields[index] = projectAreaField;
        }
        else
        {
            // Flips false to true, so the flag is true only when the plan has no field at this
            // index.
            updateChildren = !updateChildren;
        }

        if (ProjectAreaBoundariesForm != null)
        {
            await ProjectAreaBoundariesForm.UpdateField(index, updateChildren, true);
        }
    }

    /// <summary>
    /// Saves one field: it uploads new files, merges the field into the plan, recomputes the total
    /// area, then writes the field, status and timestamp sections.
    /// </summary>
    private async Task OnPatchFieldAsync(ProjectAreaFieldFormModel projectAreaField, int index)
    {
        // Snapshots of the uploaded blobs. They are restored if a later upload or writing the
        // field fails and deleted at the end either way, so a restore runs before the delete.
        var snapshots = new List<BlobVersioned>();

        if (!await SaveFieldFiles(projectAreaField, index, snapshots))
        {
            await Mediatr.Send(new RestoreSnapshotsRequestCommand() { Snapshots = snapshots });
            await Mediatr.Send(new DeleteSnapshotsRequestCommand() { Snapshots = snapshots });
            return;
        }

        if (ProjectAreaBoundariesForm != null)
        {
            // Called only after every upload has succeeded.
            await ProjectAreaBoundariesForm.UpdateField(index, false, false);
        }

        var fieldToChange = projectAreaField.ToDbEntity();

        var isNew = false;

        // ElementAtOrDefault returns null past the end. For example, with 3 stored fields, index 3
        // is appended and marked new.
        if (ProjectDesignReviewPlan.ProjectArea.Fields.ElementAtOrDefault(index) != null)
        {
            ProjectDesignReviewPlan.ProjectArea.Fields[index] = fieldToChange;
        }
        else
        {
            ProjectDesignReviewPlan.ProjectArea.Fields.Add(fieldToChange);
            isNew = true;
        }

        // Validation runs after the field is merged so the status reflects the whole form. An
        // invalid form saves the field anyway and keeps the boundaries status instead of
        // "approved".
        await formApplicant.Validate();

        // Summed over the local model, so unsaved values in other fields count. For example, 2.5
        // and 4 give 6.5.
        var totalArea = projectArea.Fields.Sum(f => f.ReportedArea);

        projectArea.TotalArea = totalArea;

        ProjectDesignReviewPlan.ProjectArea.TotalArea = totalArea;

        ProjectDesignReviewPlan.ProjectArea.BoundariesStatus = formApplicant.IsValid
            ? "approved"
            : ProjectDesignReviewPlan.ProjectArea.BoundariesStatus;

        ProjectDesignReviewPlan.ProjectArea.BoundariesUpdatedAt = DateTime.UtcNow.ToUnixTimestamp();

        try
        {
            var tasks = new List<Task<DataCommandClientResponse<ApiResponseDto>>>();

            tasks.Add(Mediatr.Send(new EditPdrpRequestCommand
            {
                Id = ProjectDesignReviewPlan.Id,
                PartitionId = ProjectDesignReviewPlan.ProjectPeriodId,
                Data = new KeyValuePair<string, object>("ProjectAreaField", fieldToChange),
                Section = "projectArea/field",
                Index = isNew ? null : index
            }));

            tasks.Add(Mediatr.Send(new EditPdrpRequestCommand
            {
                Id = ProjectDesignReviewPlan.Id,
                PartitionId = ProjectDesignReviewPlan.ProjectPeriodId,
                Data = new KeyValuePair<string, object>("string", ProjectDesignReviewPlan.ProjectArea.BoundariesStatus),
                Section = "projectArea/boundariesStatus"
            }));

            tasks.Add(Mediatr.Send(new EditPdrpRequestCommand
            {
                Id = ProjectDesignReviewPlan.Id,
                PartitionId = ProjectDesignReviewPlan.ProjectPeriodId,
                Data = new KeyValuePair<string, object>("long", ProjectDesignReviewPlan.ProjectArea.BoundariesUpdatedAt),
                Section = "projectArea/boundariesUpdatedAt"
            }));

            await Task.WhenAll(tasks);

            if (tasks.Any(x => !x.Result.Data.IsSuccess))
            {
                throw new Exception("We were unable to process your submission. Please, try later.");
            }

            // Rebuilt from the plan so the model carries the merged field, total and status.
            projectArea = new ProjectAreaFormModel(ProjectDesignReviewPlan.ProjectArea);

            // The page refreshes only when the whole form is valid; a partial save keeps the user
            // on the current edits.
            if (formApplicant.IsValid)
            {
                Toaster.Add("Your changes were submitted.", Severity.Success);
                RefreshPage.CallRequestRefresh();
            }
            else
            {
                Toaster.Add("You have successfully saved the \"" + projectAreaField.FieldName + "\" field.", Severity.Success);
            }
        }
        catch (Exception exception)
        {
            // Undoes the blob uploads when any section write fails, so stored files match the
            // unchanged field data, and reloads the plan the local field, status and time were
            // already written into.
            await Mediatr.Send(new RestoreSnapshotsRequestCommand()
            {
                Snapshots = snapshots
            });
            Console.WriteLine(exception);
            Toaster.Add("We were unable to process your submission. Please, try later.", Severity.Error);
            RefreshPage.CallRequestRefresh();
        }

        // Recomputed from the plan's Status, as at the end of OnSave.
        isEditable = ProjectDesignReviewPlan.Status != "approved";

        // Runs after success or after the restore in the catch, and after an upload failure, so
        // snapshots are always removed.
        await Mediatr.Send(new DeleteSnapshotsRequestCommand()
        {
            Snapshots = snapshots
        });
    }

    /// <summary>
    /// Uploads any newly picked boundary and excluded files for one field and records each upload
    /// in snapshots so a later failure can restore the stored blobs. Returns false after the first
    /// failed upload and shows an error; uploads already made stay in place and stay in snapshots,
    /// for the caller to restore.
    /// </summary>
    private async Task<bool> SaveFieldFiles(ProjectAreaFieldFormModel field, int index, List<BlobVersioned> snapshots = null)
    {
        // Both callers pass their list. Without one, the snapshots are collected here and then
        // dropped.
        snapshots ??= new List<BlobVersioned>();

        foreach (var boundaries in field.Boundaries)
        {
            try
            {
                // Only entries with a newly picked SourceFile are uploaded; entries without one
                // keep their existing Source.
                if (boundaries.SourceFile != null)
                {
                    var filePath = FilePathConstructor.GetPdrpProjectAreaBoundariesPath(ProjectDesignReviewPlan.ProjectId,
                        ProjectDesignReviewPlan.ProjectPeriodId,
                        ProjectDesignReviewPlan.Id,
                        index.ToString(),
                        boundaries.SourceFile.Name);

                    var response = await Mediatr.Send(new SaveWithSnapshotRequestCommand
                    {
                        File = boundaries.SourceFile,
                        Path = filePath
                    });

                    if (!response.Data.IsSuccess)
                    {
                        throw new Exception(response.Data.Message);
                    }

                    // Writing the returned URI into the model is what lets ToDbEntity persist the
                    // new location.
                    boundaries.Source = response.Data.File.Uri;

                    snapshots.Add(response.Data.File);
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception.Message);
                Toaster.Add("Failed to save the boundaries file.", Severity.Error);
                // Returning inside the loop skips the field's remaining files, including every
                // excluded file.
                return false;
            }
        }

        // Excluded files are uploaded only after all boundary files succeed, each with its own
        // path builder.
        foreach (var boundaries in field.Excluded)
        {
            try
            {
                if (boundaries.SourceFile != null)
                {
                    var filePath = FilePathConstructor.GetPdrpProjectAreaExcludedBoundariesPath(ProjectDesignReviewPlan.ProjectId,
                        ProjectDesignReviewPlan.ProjectPeriodId,
                        ProjectDesignReviewPlan.Id,
                        index.ToString(),
                        boundaries.SourceFile.Name);

                    var response = await Mediatr.Send(new SaveWithSnapshotRequestCommand
                    {
                        File = boundaries.SourceFile,
                        Path = filePath
                    });

                    if (!response.Data.IsSuccess)
                    {
                        throw new Exception(response.Data.Message);
                    }

                    boundaries.Source = response.Data.File.Uri;

                    snapshots.Add(response.Data.File);
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception.Message);
                Toaster.Add("Failed to save the boundaries file.", Severity.Error);
                return false;
            }
        }

        return true;
    }
}
