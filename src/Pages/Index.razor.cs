/*
 * Shows a server-paged table of the signed-in user's projects, filtered by country, status and
 * search text. Each filter handler writes into the shared projectFilterModel and asks the table to
 * reload. The table then calls LoadProjects with its paging state, and LoadProjects sends the
 * request through MediatR. When the route carries a project id and a part id, the first render
 * opens the project drawer for them and then calls the ChangeUrl script with "/".
 */
using Zaldetor.CosmosDB.Extensions;
using BrideNex.Commons.Client.Commands;
using BrideNex.Commons.Client.Helper;
using BrideNex.Commons.Client.Shared.Dropdown;
using BrideNex.Commons.Client.Shared.Misc;
using BrideNex.Program.Manager.Client.Pages.Projects;
using BrideNex.Program.Manager.Client.Shared;
using BrideNex.Shared.Model;
using BrideNex.Shared.Responses;
using BrideNex.Shared.Responses.Base;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using Zaldetor.Model.Projects;

namespace BrideNex.Program.Manager.Client.Pages
{
    [Authorize]
    [Route("/")]
    [Route("/{projectId}/{partId}")]
    public partial class Index
    {
        [Inject]
        private IJSRuntime JSRuntime { get; set; } = null!;
        [Inject]
        private NavigationManager NavigationManager { get; set; } = null!;
        [Inject]
        private IMediator Mediatr { get; set; } = null!;
        [Inject]
        private ISnackbar Toaster { get; set; } = null!;
        [CascadingParameter]
        protected Zaldetor.Model.Users.User UserProfile { get; private set; } = new();
        /// <summary>
        /// projects and totalCount keep the last page that loaded successfully. LoadProjects
        /// returns them again when a request fails or is skipped.
        /// </summary>
        private List<Project> projects = new List<Project>();
        private MudTable<Project> _table = new();
        private ProjectFilterModel projectFilterModel = new ProjectFilterModel();
        private List<DropdownOptionViewModel> userList = new();
        private int totalCount;
        private bool isFirstRender;
        /// <summary>
        /// OnViewProject calls PrepareAsync on this drawer, so it must be assigned before a project
        /// is opened.
        /// </summary>
        private ProjectViewDrawer projectViewDrawer;
        private bool viewProjectDrawer;
        private bool isLoading;
        [Parameter] public string ProjectId { get; set; }
        [Parameter] public string PartId { get; set; }
        private bool isShowFilter = true;
        private Color textColor = Color.Primary;

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // OnViewProject takes the partition id first, so PartId is passed before ProjectId.
            if (firstRender == true && !string.IsNullOrEmpty(ProjectId) && !string.IsNullOrEmpty(PartId))
            {
                await OnViewProject(PartId, ProjectId);
                await JSRuntime.InvokeVoidAsync("ChangeUrl", "/");
                // Clearing the ids here matches the component's parameters to the "/" address it
                // now shows.
                ProjectId = string.Empty;
                PartId = string.Empty;
            }
        }
        protected override async Task OnInitializedAsync()
        {
            if (UserProfile != null && UserProfile.Id?.Length > 0)
            {
                await GetProjectWithFilter();
            }
        }
        /// <summary>
        /// Builds the request from the filter model and the table's page and page size. It returns
        /// that page's items and total, or the stored page if the request fails or the user has no
        /// Id.
        /// </summary>
        public async Task<TableData<Project>> LoadProjects(TableState state, CancellationToken token)
        {
            try
            {
                isLoading = true;
                StateHasChanged();
                if (UserProfile.Id?.Length > 0)
                {
                    var listRequest = new GetProjectsForProjectManagerRequestCommand()
                    {
                        UserId = UserProfile.Id,
                        Country = projectFilterModel.Country,
                        Status = projectFilterModel.Status?.ToLower(),
                        SearhText = projectFilterModel.Search,
                        Page = state.Page,
                        PageSize = state.PageSize,
                    };
                    var response = await Mediatr.Send(listRequest);
                    if (!response.Data.IsSuccess)
                    {
                        // A failed response goes to the same catch as a transport error. In both
                        // cases the table keeps the previous page's items and count, and the error is shown.
                        throw new Exception(response.Data.Message);
                    }
                    var paginate = response.Data.Projects;
                    projects = paginate.Data;
                    totalCount = paginate.TotalCount;

                    isLoading = false;

                    StateHasChanged();

                    return new TableData<Project>
                    {
                        Items = paginate.Data,
                        TotalItems = paginate.TotalCount,
                    };

                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                Toaster.Add($"We were unable to process your request. {ex.Message}", Severity.Error);
                isLoading = false;
                StateHasChanged();
            }
            return new TableData<Project> { Items = projects, TotalItems = totalCount };
        }
        private void OnFilterClick()
        {
            // The button colour follows the panel: Primary while the filter is shown, Secondary
            // while it is hidden.
            isShowFilter = !isShowFilter;
            if (isShowFilter)
            {
                textColor = Color.Primary;
            }
            else
            {
                textColor = Color.Secondary;
            }
        }
        private async Task OnSearch(string text)
        {
            projectFilterModel.Search = text;
            await GetProjectWithFilter();
        }
        private async Task GetProjectWithFilter()
        {
            // Every filter handler ends here. If there is no table or no user Id, the change is
            // only stored, and it takes effect on the next reload.
            if (_table != null && UserProfile.Id?.Length > 0)
            {
                await _table.ReloadServerData();
            }
        }
        public async void GetProjectsByStatus(IEnumerable<string> values)
        {
            // Only the first selected status is used. For example, {"Open","Closed"} filters on
            // "Open", and an empty selection clears the status to an empty string.
            if (values.Count() > 0)
            {
                projectFilterModel.Status = values.First();
            }
            else
            {
                projectFilterModel.Status = string.Empty;
            }
            await GetProjectWithFilter();
        }
        public async Task GetCountryCode(string value)
        {
            projectFilterModel.Country = value;
            await GetProjectWithFilter();
        }
        private async Task OnViewProject(string partitionId, string projectId)
        {
            // If either id is missing, the method returns and the drawer state is left as it was.
            if (String.IsNullOrEmpty(partitionId) || String.IsNullOrEmpty(projectId))
            {
                return;
            }
            await projectViewDrawer.PrepareAsync(projectId, partitionId);


            // This toggles the drawer instead of setting it open, so a second call closes it
            // again.
            viewProjectDrawer = !viewProjectDrawer;
            isLoading = false;
            StateHasChanged();
        }
    }
}
