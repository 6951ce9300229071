/*
 * Renders a project design review plan's participation agreement as a form with a heading, the
 * last-updated time, a review checkbox, two PDF download buttons and a submit button.
 * OnParametersSet rebuilds the form model from the plan's MrvContract each time parameters arrive,
 * and marks the view finalized once the plan status is "approved". Each download sends a
 * GetFileContentRequestCommand through MediatR with a stored path and hands the returned bytes to
 * the browser download service. Submit validates the captured MudForm, copies the signed-contract
 * path and a fresh timestamp onto the plan, saves both as two concurrent section edits, then
 * requests a page refresh.
 */
using BlazorDownloadFile;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using MudBlazor;
using BrideNex.Commons.Client.Extensions;
using BrideNex.Commons.Client.Commands;
using BrideNex.Commons.Client.Input;
using BrideNex.Commons.Client.Services;
using BrideNex.Commons.Client.Shared.Misc;
using BrideNex.Commons.Client.Validation;
using BrideNex.Shared;
using BrideNex.Shared.Responses;
using Zaldetor.Model.Projects;
using Zaldetor.Model.Projects.PDRP;
using Zaldetor.Model.Projects.PIN;
using BrideNex.Commons.Client.Forms.Projects.PIN.Model;
using MediatR;
using Zaldetor.CosmosDB.Extensions;
using BrideNex.Shared.Responses.Base;
using System.Net.Http;

namespace BrideNex.Program.Manager.Client.Pages.PDRP
{
    public class MRVContractView : ComponentBase
    {
        /// <summary>
        /// SVG markup passed as the Icon of both download buttons.
        /// </summary>
        private const string DownloadIcon = "<g><path d=\"M0,0h24v24H0V0z\" fill=\"none\"/></g><g><path d=\"M18,2h-8L4,8v12c0,1.1,0.9,2,2,2h12c1.1,0,2-0.9,2-2V4C20,2.9,19.1,2,18,2z M12,17l-4-4h3V9.02L13,9v4h3L12,17z\"/></g>";

        /// <summary>
        /// Parameters start as new instances so the component holds an object before a parent
        /// supplies one.
        /// </summary>
        [Parameter] public ProjectDesignReviewPlan ProjectDesignReviewPlan { get; set; } = new ProjectDesignReviewPlan();
        [Parameter] public Project Project { get; set; } = new Project();
        [Parameter] public string PmRole { get; set; } = string.Empty;

        /// <summary>
        /// Filled by dependency injection before any lifecycle method runs; the null! initializers
        /// only satisfy nullable analysis.
        /// </summary>
        [Inject] private IBlazorDownloadFileService DownloadFileService { get; set; } = null!;
        [Inject] private IJSRuntime JsRuntime { get; set; } = null!;
        [Inject] private ISnackbar Toaster { get; set; } = null!;
        [Inject] private IMediator Mediatr { get; set; } = null!;
        [Inject] private IRefreshRequestService RefreshPage { get; set; } = null!;

        /// <summary>
        /// Replaced after render by the instance captured in BuildRenderTree; OnApprove calls
        /// Validate and reads IsValid on that captured form, not on this initial object.
        /// </summary>
        private MudForm formApplicant = new MudForm();
        /// <summary>
        /// Its ValueChanged-free ValidateValue method is handed to MudForm as the per-field
        /// Validation delegate.
        /// </summary>
        private MrvContractFormModel.MrvContractValidator mrvContractValidator = new MrvContractFormModel.MrvContractValidator();
        /// <summary>
        /// Working copy of the plan's MrvContract; OnParametersSet replaces it whenever the parent
        /// re-renders with parameters, discarding unsaved edits such as the checkbox value.
        /// </summary>
        private MrvContractFormModel projectContract = new MrvContractFormModel();

        private bool isEditable;
        /// <summary>
        /// True only while the plan status equals "approved"; it disables the review checkbox.
        /// </summary>
        private bool finalized;

        /// <summary>
        /// Builds the tree by hand instead of from markup; each Open/AddAttribute call carries a
        /// fixed sequence number that the renderer uses to match call sites between renders, so
        /// numbers must stay constant per call site when editing.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Converts the validator's method group to the delegate type that MudForm's Validation
            // parameter is given.
            Func<object, string, Task<IEnumerable<string>>> validation = mrvContractValidator.ValidateValue;

            builder.OpenComponent<MudForm>(0);
            builder.AddAttribute(1, "Model", projectContract);
            builder.AddAttribute(2, "Validation", validation);
            // Nesting is form, then grid, then one MudItem per row, each row supplied as its own
            // RenderFragment.
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(form =>
            {
                form.OpenComponent<MudGrid>(4);
                form.AddAttribute(5, "ChildContent", (RenderFragment)(grid =>
                {
                    grid.OpenComponent<MudItem>(6);
                    grid.AddAttribute(7, "lg", 12);
                    grid.AddAttribute(8, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudText>(9);
                        item.AddAttribute(10, "Typo", Typo.h5);
                        item.AddAttribute(11, "ChildContent", (RenderFragment)(text =>
                        {
                            text.AddMarkupContent(12, "<b>Project Participation Agreement</b>");
                        }));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(14);
                    grid.AddAttribute(15, "lg", 12);
                    grid.AddAttribute(16, "Class", "updatedate-tr-sticky");
                    grid.AddAttribute(17, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<LastUpdatedTime>(18);
                        // Reads UpdatedAt from the plan itself rather than the form copy, so after
                        // OnApprove stamps the plan the refreshed view shows that new time.
                        item.AddAttribute(19, "UpdatedAt", ProjectDesignReviewPlan.MrvContract.UpdatedAt);
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(21);
                    grid.AddAttribute(22, "lg", 12);
                    grid.AddAttribute(23, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudCheckBox<bool>>(24);
                        item.AddAttribute(25, "ReadOnly", isEditable);
                        item.AddAttribute(26, "Label", " I have reviewed the Project Interst Note");
                        item.AddAttribute(27, "Disabled", finalized);
                        item.AddAttribute(28, "Color", Color.Primary);
                        item.AddAttribute(29, "Value", projectContract.ReviewedPin);
                        // Writes only into the form model; OnApprove does not copy ReviewedPin
                        // back to the plan, so it affects validation but is not saved here.
                        item.AddAttribute(30, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => projectContract.ReviewedPin = value));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(32);
                    grid.AddAttribute(33, "lg", 12);
                    grid.AddAttribute(34, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<LoadingButton>(35);
                        item.AddAttribute(36, "ShowIcon", true);
                        item.AddAttribute(37, "Icon", DownloadIcon);
                        item.AddAttribute(38, "ButtonType", ButtonType.Button);
                        item.AddAttribute(39, "Variant", Variant.Filled);
                        item.AddAttribute(40, "Color", Color.Primary);
                        // The callback is typed for a string argument, but OnDownloadPin takes
                        // none, so any value the button passes is ignored.
                        item.AddAttribute(41, "OnClick", EventCallback.Factory.Create<string>(this, OnDownloadPin));
                        item.AddAttribute(42, "Text", "Download Project Interest Note");
                        item.AddAttribute(43, "LoadingText", "Downloading Project Interest Note");
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(45);
                    grid.AddAttribute(46, "lg", 12);
                    grid.AddAttribute(47, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudText>(48);
                        item.AddAttribute(49, "Typo", Typo.h6);
                        item.AddAttribute(50, "Class", "mb-3");
                        item.AddAttribute(51, "ChildContent", (RenderFragment)(text =>
                        {
                            text.AddMarkupContent(52, "<b>Agreement</b>");
                        }));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(54);
                    grid.AddAttribute(55, "lg", 12);
                    grid.AddAttribute(56, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<LoadingButton>(57);
                        item.AddAttribute(58, "ShowIcon", true);
                        item.AddAttribute(59, "Icon", DownloadIcon);
                        item.AddAttribute(60, "ButtonType", ButtonType.Button);
                        item.AddAttribute(61, "Variant", Variant.Filled);
                        item.AddAttribute(62, "Color", Color.Primary);
                        item.AddAttribute(63, "OnClick", EventCallback.Factory.Create<string>(this, OnDownloadSignedContract));
                        item.AddAttribute(64, "Text", "Download Signed Agreement");
                        item.AddAttribute(65, "LoadingText", "Downloading Signed Agreement");
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();
                }));
                form.CloseComponent();
            }));
            // Stores the rendered MudForm in formApplicant; the capture must be added after the
            // form's attributes and before CloseComponent.
            builder.AddComponentReferenceCapture(66, value => formApplicant = (MudForm)value);
            builder.CloseComponent();

            // Sits after the form in its own div, so clicking it relies on OnApprove to trigger
            // validation explicitly.
            builder.OpenElement(68, "div");
            builder.AddAttribute(69, "class", "mt-10");
            builder.OpenComponent<LoadingButton>(70);
            builder.AddAttribute(71, "ButtonType", ButtonType.Submit);
            builder.AddAttribute(72, "Variant", Variant.Filled);
            builder.AddAttribute(73, "Color", Color.Primary);
            builder.AddAttribute(74, "Text", "Submit");
            builder.AddAttribute(76, "OnClick", EventCallback.Factory.Create<string>(this, OnApprove));
            builder.AddAttribute(75, "LoadingText", "Submiting");
            builder.CloseComponent();
            builder.CloseElement();
        }

        protected override void OnParametersSet()
        {
            // A fresh model per parameter set means the form always mirrors the latest MrvContract
            // the parent passed in.
            projectContract = new MrvContractFormModel(ProjectDesignReviewPlan.MrvContract);
            // Case-sensitive exact match; any other status, including null, leaves the checkbox
            // enabled.
            finalized = ProjectDesignReviewPlan.Status == "approved";
        }

        private void OnInputFileChangedSignedContract(InputFileChangeEventArgs e)
        {
            // Reads up to ten selected files; selecting more makes GetMultipleFiles throw, which
            // happens before the try block below.
            var files = e.GetMultipleFiles(10);

            // Check if file is too big
            try
            {
                // Any exception from the validator is reported as a toast and the model keeps its
                // previous file; only when validation passes is the first file stored.
                FileValidator.Validate(files, 1, new[] { "application/pdf" }, 10d);
            }
            catch
            {
                Toaster.Add("Please, upload the signed contract PDF. The contract PDF should not exceed 10MB.", Severity.Normal);
                return;
            }

            // Update model
            projectContract.SignedContractFile = files[0];
        }

        /// <summary>
        /// Fetches the signed agreement by its stored path and names the download from the project
        /// title, e.g. Entity "North Farm" and Location "Valley" give "PPA for North Farm,
        /// Valley.pdf".
        /// </summary>
        private async Task OnDownloadSignedContract()
        {
            var result = await Mediatr.Send(new GetFileContentRequestCommand
            {
                Path = projectContract.SignedContractFilePath
            });

            // Only the response's IsSuccess flag decides the branch; any failure shows a generic
            // error toast instead of a download.
            if (result.Data.IsSuccess)
            {
                // Content is buffered up to the FileMaxSizes.MB40 limit and sent with the PDF
                // content type.
                await DownloadFileService.DownloadFile(
                    $"PPA for {Project.TitleComponents.Entity}, {Project.TitleComponents.Location}.pdf",
                    result.Data.Content,
                    maxMemoryBufferSizeFileWeightInBytes: FileMaxSizes.MB40, contentType: "application/pdf");
            }
            else
            {
                Toaster.Add("Failed to download file. Please, try again later.", Severity.Error);
            }
        }

        /// <summary>
        /// Same flow as the agreement download, but reads PinFilePath and prefixes the file name
        /// with "PIN for".
        /// </summary>
        private async Task OnDownloadPin()
        {
            var result = await Mediatr.Send(new GetFileContentRequestCommand
            {
                Path = projectContract.PinFilePath
            });

            if (result.Data.IsSuccess)
            {
                await DownloadFileService.DownloadFile(
                    $"PIN for {Project.TitleComponents.Entity}, {Project.TitleComponents.Location}.pdf",
                    result.Data.Content,
                    maxMemoryBufferSizeFileWeightInBytes: FileMaxSizes.MB40, contentType: "application/pdf");
            }
            else
            {
                Toaster.Add("Failed to download file. Please, try again later.", Severity.Error);
            }
        }
        /// <summary>
        /// Does nothing when validation fails; otherwise saves and refreshes the page whether
        /// saving succeeded or not.
        /// </summary>
        private async Task OnApprove()
        {
            // Validate runs the field validators over the form model; IsValid is read only after
            // it completes.
            await formApplicant.Validate();

            if (formApplicant.IsValid)
            {
                // Calls a page-level JavaScript function named ScrollToTop, which must exist in
                // the host page or the call throws before anything is saved.
                await JsRuntime.InvokeVoidAsync("ScrollToTop");

                // The plan object is updated locally before the save, so it holds the new values
                // even if the requests below fail.
                ProjectDesignReviewPlan.MrvContract.SignedContract = projectContract.SignedContractFilePath;

                // Save changes to database
                ProjectDesignReviewPlan.MrvContract.UpdatedAt = DateTime.UtcNow.ToUnixTimestamp();
                try
                {
                    // Both edits are started at once and awaited together rather than one after
                    // the other.
                    List<Task<DataCommandClientResponse<ApiResponseDto>>> tasks = new List<Task<DataCommandClientResponse<ApiResponseDto>>>();

                    // Each edit targets one section path and tags its value with a type key:
                    // "string" for the file path, "long" for the Unix timestamp.
                    tasks.Add(Mediatr.Send(new EditPdrpRequestCommand()
                    {
                        Id = ProjectDesignReviewPlan.Id,
                        PartitionId = ProjectDesignReviewPlan.ProjectPeriodId,
                        Data = new KeyValuePair<string, object>("string", ProjectDesignReviewPlan.MrvContract.SignedContract),
                        Section = "mrvContract/signedContract"
                    }));
                    tasks.Add(Mediatr.Send(new EditPdrpRequestCommand()
                    {
                        Id = ProjectDesignReviewPlan.Id,
                        PartitionId = ProjectDesignReviewPlan.ProjectPeriodId,
                        Data = new KeyValuePair<string, object>("long", ProjectDesignReviewPlan.MrvContract.UpdatedAt),
                        Section = "mrvContract/updatedAt"
                    }));

                    // If either send throws, this await rethrows and the catch block reports the
                    // failure.
                    await Task.WhenAll(tasks);

                    // A request that completes but reports failure is turned into an exception so
                    // both kinds of failure reach the same error toast.
                    if (tasks.Any(x => !x.Result.Data.IsSuccess))
                    {
                        throw new Exception("We were unable to process your submission. Please, try later.");
                    }

                    Toaster.Add("Your changes were submitted.", Severity.Success);
                }
                catch (Exception e)
                {
                    // Writes the exception to the console; the user sees only the generic message.
                    Console.WriteLine(e);
                    Toaster.Add("We were unable to process your submission. Please, try later.", Severity.Error);
                }

                // Runs after success and after failure, but is skipped when validation fails.
                RefreshPage.CallRequestRefresh();
            }
        }
    }
}
