/*
 * Runs a Blazor page for one design review plan. The page has a left menu of collapsible sections
 * of timeline items and, beside it, a DynamicComponent that shows the form chosen from the menu or
 * from the address. OnInitializedAsync loads the plan, its project and the signed-in manager's
 * role through MediatR and builds the menu. It then subscribes to the refresh service, so each
 * refresh request reloads the data and re-picks the form through RefreshList. A menu click goes
 * through OnOpenForm, which navigates and swaps the component type directly. The parameters
 * dictionary is shared state: TimelineModelList puts the plan, project and role in it, and
 * RefreshList and OnOpenForm add or remove the optional GhgId, Form and Action entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Zaldetor.Model.Users;
using MudBlazor;
using BrideNex.Shared.Responses;
using BrideNex.Commons.Client.Shared.Misc;
using MediatR;
using BrideNex.Shared.Responses.Base;
using BrideNex.Commons.Client.Commands;
using BrideNex.Commons.Client.Input;
using BrideNex.Commons.Client.Shared.Projects;
using Zaldetor.Model.Projects;
using BrideNex.Program.Manager.Client.Pages.PDRP.GHG;
using BrideNex.Commons.Client.Extensions;
using Zaldetor.Model.CFT.Crops;
using Zaldetor.Model.CFT.Beefs;
using Zaldetor.Model.CFT.Rices;
using Zaldetor.Model.CFT.Potatos;
using Zaldetor.Model.CFT.Dairys;
using BrideNex.Commons.Client.Services;
using Zaldetor.Model.Projects.PDRP;
using BrideNex.Commons.Client.Forms.Projects.PDRP.Common;

namespace BrideNex.Program.Manager.Client.Pages.PDRP;

/// <summary>
/// The four templates share the partition and plan ids. pageType names a menu item by its
/// PageTypeName, and the longer forms add a form and an action, with an optional GHG record id
/// before them. For example, /pdrp/p1/d1/summaryAndClaimView/f/a fills PageType, Form and Action
/// and leaves GhgId unset.
/// </summary>
[Authorize]
[Route("/pdrp/{partitionId}/{pdrpId}/")]
[Route("/pdrp/{partitionId}/{pdrpId}/{pageType}/")]
[Route("/pdrp/{partitionId}/{pdrpId}/{pageType}/{form}/{action}")]
[Route("/pdrp/{partitionId}/{pdrpId}/{pageType}/{ghgId}/{form}/{action}")]
public class ProjectDesignReviewPlanLayout : BaseScrollComponent, IDisposable
{
    /// <summary>
    /// Source of app-wide refresh requests. The handler attached in OnInitializedAsync is detached
    /// in Dispose.
    /// </summary>
    [Inject] private IRefreshRequestService RefreshPage { get; set; } = null!;
    /// <summary>
    /// Shows a failure message when the manager's access record can't be read.
    /// </summary>
    [Inject] private ISnackbar Toaster { get; set; } = null!;

    /// <summary>
    /// Each load of plan, project and access record goes out as a request command through this
    /// mediator.
    /// </summary>
    [Inject]
    private IMediator Mediatr { get; set; } = null!;

    /// <summary>
    /// The main layout cascades null until the signed-in profile has arrived, then creates this page again.
    /// </summary>
    [CascadingParameter] public ProgramManager UserProfile { get; set; } = new();

    /// <summary>
    /// Partition and plan ids from the address. Both are sent with the plan request and rebuilt
    /// into the address in OnOpenForm.
    /// </summary>
    [Parameter] public string PartitionId { get; set; } = string.Empty;
    [Parameter] public string PdrpId { get; set; } = string.Empty;
    /// <summary>
    /// Holds the PageTypeName of the item to show. OnOpenForm overwrites it before navigating.
    /// </summary>
    [Parameter] public string PageType { get; set; } = string.Empty;
    [Parameter] public string Form { get; set; } = string.Empty;
    /// <summary>
    /// Read only in RefreshList, and only when Action is also non-empty.
    /// </summary>
    [Parameter] public string GhgId { get; set; } = string.Empty;
    /// <summary>
    /// Together with Form, forwarded only to the summary form; see RefreshList.
    /// </summary>
    [Parameter] public string Action { get; set; } = string.Empty;

    /// <summary>
    /// Type rendered by the DynamicComponent on the right. It starts as the about view and changes
    /// in RefreshList or OnOpenForm.
    /// </summary>
    private Type component = typeof(ProjectDesignReviewPlanAboutView);
    /// <summary>
    /// Handed to the current component type as its parameters. Dictionary.Add throws on a duplicate
    /// key, so every Add in this class comes after a Remove or a ContainsKey check.
    /// </summary>
    private Dictionary<string, object> parameters = new Dictionary<string, object>();
    /// <summary>
    /// Starts as an empty plan so the grid renders before the first load. If the plan request
    /// returns no plan, the page shows NotFoundComponent instead.
    /// </summary>
    private ProjectDesignReviewPlan projectDesignReviewPlan = new ProjectDesignReviewPlan();
    private Project project = new Project();
    /// <summary>
    /// Flat list of every menu item in menu order, searched by PageTypeName in RefreshList. While
    /// it is non-empty, TimelineModelList doesn't rebuild the menu.
    /// </summary>
    private List<TimelineModel> timelineModelList = new List<TimelineModel>();
    /// <summary>
    /// Menu sections, each with a header text, a header status and its own item list.
    /// </summary>
    private List<TimelineWithSectionModel> timelineWithSectionModel = new List<TimelineWithSectionModel>();
    /// <summary>
    /// Expanded flag per section, keyed by section position 0, 1, 2 and so on. It is filled during
    /// rendering, the first time each section is drawn.
    /// </summary>
    private Dictionary<int, bool> isPanelExpanded = new Dictionary<int, bool>();
    /// <summary>
    /// Kept so Dispose removes the same delegate instance that was attached. A new lambda would not
    /// match it and would leave the handler attached.
    /// </summary>
    private Action refreshRequested;

    /// <summary>
    /// Renders the grid only while a plan is loaded: a 3-column side menu with the project title
    /// and one expansion panel per section, and a 9-column area with the current form.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // The plan is null only when a successful plan request returned no plan.
        if (projectDesignReviewPlan != null)
        {
            __builder.OpenComponent<MudGrid>(0);
            __builder.AddAttribute(1, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
            {
                __builder2.OpenComponent<MudItem>(2);
                __builder2.AddAttribute(3, "lg", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(3));
                __builder2.AddAttribute(4, "id", "side-nav");
                __builder2.AddAttribute(5, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                {
                    __builder3.OpenComponent<MudExpansionPanels>(6);
                    __builder3.AddAttribute(7, "MultiExpansion", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                    __builder3.AddAttribute(8, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) =>
                    {
                        __builder4.OpenElement(9, "div");
                        __builder4.AddAttribute(10, "class", "mb-2");
                        __builder4.OpenComponent<TitleInput>(11);
                        __builder4.AddAttribute(12, "IsEditable", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                        // Going back hands the plan's owner and project ids to OnGoProjectPage.
                        // They are read at click time, so they follow the plan loaded last.
                        __builder4.AddAttribute(13, "OnGoBack", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, new System.Action<object>(_ => OnGoProjectPage(projectDesignReviewPlan.ProjectOwnerId, projectDesignReviewPlan.ProjectId)))));
                        __builder4.AddAttribute(14, "Project", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Project>(project));
                        __builder4.CloseComponent();
                        __builder4.CloseElement();
                        // Once TimelineModelList has built the menu there are six sections. Before
                        // that the list is empty and only the title is shown.
                        for (int i = 0; i < timelineWithSectionModel.Count; i++)
                        {
                            // Copied so each panel's lambdas capture their own section position
                            // rather than the shared loop variable, which would equal Count once
                            // the loop ends.
                            int index = i;
                            if (!isPanelExpanded.ContainsKey(index))
					            {
							            // The first section starts collapsed and every later one
							            // expanded. An entry is added once; after that only
							            // ExpandedChanged changes it.
							            isPanelExpanded.Add(index, index == 0 ? false : true);
					            }
                            __builder4.OpenComponent<MudExpansionPanel>(15);
                            // Reads the flag at position index of the dictionary's enumeration.
                            // Entries are only ever added with keys 0, 1, 2 and so on, in that
                            // order, and none is removed.
                            __builder4.AddAttribute(16, "Expanded", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(isPanelExpanded.ToList()[index].Value));
                            // User toggles are written back through ExpandedChanged, so the flag
                            // survives re-renders.
                            __builder4.AddAttribute(17, "ExpandedChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<bool>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, EventCallback.Factory.CreateInferred(this, __value => ExpandedChanged(__value, index), isPanelExpanded.ToList()[index].Value))));
                            __builder4.AddAttribute(18, "Class", "expansion-panal-bg-color");
                            __builder4.AddAttribute(19, "HideIcon", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                            __builder4.AddAttribute(20, "TitleContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder5) =>
                            {
                                __builder5.OpenElement(21, "div");
                                __builder5.AddAttribute(22, "class", "spread-content");
                                __builder5.OpenElement(23, "div");
                                __builder5.AddAttribute(24, "class", "d-flex align-center");
                                __builder5.OpenComponent<MudIcon>(25);
                                __builder5.AddAttribute(26, "Class", "mr-4");
                                // One of two icon path strings, chosen by the same expanded flag.
                                __builder5.AddAttribute(27, "Icon", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(isPanelExpanded.ElementAt(index).Value ? "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M7 10l5 5 5-5z\"/>" : "<path d=\"M10 17l5-5-5-5v10z\"/><path d=\"M0 24V0h24v24H0z\" fill=\"none\"/>"));
                                __builder5.CloseComponent();
                                __builder5.AddMarkupContent(28, "\r\n                                    ");
                                __builder5.OpenComponent<MudText>(29);
                                __builder5.AddAttribute(30, "Class", "expansion-header-pdrp");
                                __builder5.AddAttribute(31, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder6) =>
                                {
                                    __builder6.AddContent(32, timelineWithSectionModel[index].Content);
                                    // Only sections built with IsShowStatusIcon show a status
                                    // badge; these are the first two. The badge appears only when
                                    // their header status is not empty.
                                    if (timelineWithSectionModel[index].IsShowStatusIcon && !string.IsNullOrEmpty(timelineWithSectionModel[index].Status))
                                    {
                                        __builder6.OpenElement(33, "div");
                                        __builder6.AddAttribute(34, "class", "timeline-section-header");
                                        // Each of the three non-empty values that
                                        // GetTimelineHeaderStatus can return picks its own inline
                                        // SVG.
                                        if (timelineWithSectionModel[index].Status == "isApproved")
                                        {
                                            __builder6.AddMarkupContent(35, "<svg class=\"mud-icon-root mud-svg-icon svg-pending-approve mud-icon-size-medium\" focusable=\"false\" viewBox=\"0 0 24 24\" aria-hidden=\"true\"><path d=\"M0 0h24v24H0z\" fill=\"none\"></path>\r\n                                                        <path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm1 15h-2v-2h2v2zm0-4h-2V7h2v6z\"></path></svg>");
                                        }
                                        else if (timelineWithSectionModel[index].Status == "isPending")
                                        {
                                            __builder6.AddMarkupContent(36, "<svg width=\"35\" height=\"35\" viewBox=\"0 0 40 40\" fill=\"none\"><path class=\"svg-pending\" d=\"M21.368 6V8.83225C27.5292 9.58938 31.894 15.1838 31.1361 21.339C30.4905 26.4427 26.4766 30.4947 21.368 31.0976V33.9019C29.0871 33.1307 34.701 26.2884 33.929 18.5769C33.2975 11.9169 28.0064 6.65899 21.368 6ZM18.5611 6.04206C15.8243 6.30846 13.2138 7.36004 11.0806 9.12669L13.0875 11.2018C14.6594 9.93991 16.5541 9.12669 18.5611 8.84627V6.04206ZM9.10167 11.1037C7.34685 13.2311 6.26694 15.8331 6 18.5769H8.80694C9.0736 16.5859 9.85954 14.693 11.1086 13.1087L9.10167 11.1037ZM6.01403 21.3811C6.29473 24.1292 7.3754 26.7231 9.1157 28.8543L11.1086 26.8493C9.86927 25.2643 9.07915 23.3757 8.82097 21.3811H6.01403ZM13.0875 28.9104L11.0806 30.8312C13.2065 32.6017 15.8092 33.7042 18.5611 34V31.1958C16.5645 30.9379 14.674 30.1485 13.0875 28.9104Z\"></path>\r\n                                                        <path class=\"svg-pending\" d=\"M17 18.3333V15H23V18.3333L21.2857 20L23 21.6667V25H17V21.6667L18.7143 20L17 18.3333Z\" stroke-width=\"2.5\"></path>\r\n                                                        <path class=\"svg-pending\" d=\"M18.5 22.5V23.5H21.5V22.5H18.5Z\"></path></svg>");
                                        }
                                        else if (timelineWithSectionModel[index].Status == "approved")
                                        {
                                            __builder6.AddMarkupContent(37, "<svg class=\"mud-icon-root mud-svg-icon svg-approve mud-icon-size-medium\" focusable=\"false\" viewBox=\"0 0 24 24\" aria-hidden=\"true\"><path d=\"M0 0h24v24H0z\" fill=\"none\"></path>\r\n                                                        <path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm-2 15-5-5 1.41-1.41L10 14.17l7.59-7.59L19 8l-9 9z\"></path></svg>");
                                        }
                                        __builder6.CloseElement();
                                    }
                                }));
                                __builder5.CloseComponent();
                                __builder5.CloseElement();
                                __builder5.CloseElement();
                            }));
                            // Panel body: the section's items drawn as a Timeline.
                            __builder4.AddAttribute(38, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder5) =>
                            {
                                __builder5.OpenComponent<Timeline>(39);
                                __builder5.AddAttribute(40, "IsClass", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                                __builder5.AddAttribute(41, "TimelineModel", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<List<TimelineModel>>(timelineWithSectionModel[index].TimelineModels));
                                // Clicking an item in any section calls OnOpenForm with that item.
                                __builder5.AddAttribute(42, "OnOpenForm", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<TimelineModel>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<TimelineModel>(this, OnOpenForm)));
                                __builder5.CloseComponent();
                            }));
                            __builder4.CloseComponent();
                        }
                    }));
                    __builder3.CloseComponent();
                }));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(43, "\r\n        ");
                __builder2.OpenComponent<MudItem>(44);
                __builder2.AddAttribute(45, "lg", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(9));
                __builder2.AddAttribute(46, "Class", "mt-6 pr-8");
                __builder2.AddAttribute(47, "id", "content-wrapper");
                __builder2.AddAttribute(48, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                {
                    // Renders whichever type component holds, with the shared parameters
                    // dictionary. Changing either and re-rendering swaps or updates the form.
                    __builder3.OpenComponent<DynamicComponent>(49);
                    __builder3.AddAttribute(50, "Type", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Type>(component));
                    __builder3.AddAttribute(51, "Parameters", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<IDictionary<string, object>>((IDictionary<string, object>)(parameters)));
                    __builder3.CloseComponent();
                }));
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
        }
        else
        {
            // Shown instead of the menu and form when no plan is loaded.
            __builder.OpenComponent<NotFoundComponent>(52);
            __builder.CloseComponent();
        }
    }
    /// <summary>
    /// Stores the new expanded state for the section at index. The next render reads it back.
    /// </summary>
    private void ExpandedChanged(bool newVal, int index)
    {
        isPanelExpanded[index] = newVal;
    }

    /// <summary>
    /// The first TimelineModelList call runs while timelineModelList is still empty, so it builds
    /// the menu. RefreshList then calls it again, which only reloads data and parameters, and picks
    /// the form from the address. The refresh handler is attached between the two calls.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        if (UserProfile == null)
        {
            return;
        }

        timelineModelList = await TimelineModelList();
        // Any part of the app that raises a refresh request makes this page reload its data and
        // re-pick the form from the current address, until the page is disposed.
        refreshRequested = async () => await RefreshList();
        RefreshPage.RefreshRequested += refreshRequested;
        // On the bare /pdrp/{partitionId}/{pdrpId}/ route, PageType is empty, so RefreshList
        // returns at once. The about view then keeps the parameters set by the load above.
        await RefreshList();
    }

    /// <summary>
    /// Detaches the refresh handler so the service no longer calls into this page. If
    /// initialization returned early, the field is null and removing it changes nothing.
    /// </summary>
    public void Dispose()
    {
        RefreshPage.RefreshRequested -= refreshRequested;
    }

    /// <summary>
    /// Reloads the data and parameters, stores the returned item list, then asks for a re-render.
    /// </summary>
    private async Task GetTimelineModelList()
    {
        timelineModelList = await TimelineModelList();
        StateHasChanged();
    }

    /// <summary>
    /// Fetches the plan, then its project by the plan's owner and project ids, then the signed-in
    /// manager's access record for that project. The order is needed because each request uses ids
    /// from the one before. The menu sections are built only while timelineModelList is empty, so
    /// later calls refresh the data and parameters but leave the menu and its items as they are.
    /// Returns the flat item list, or a new empty list if the plan or project request fails.
    /// </summary>
    private async Task<List<TimelineModel>> TimelineModelList()
    {
        int index = 0;
				if (timelineWithSectionModel == null)
				{
						timelineWithSectionModel = new List<TimelineWithSectionModel>();
				}

        var pdrpResponse = await Mediatr.Send(new GetPdrpRequestCommand() { Id = PdrpId, PartitionId = PartitionId });
        // On failure nothing is built, and the previous plan, project and parameters stay in
        // place.
        if (!pdrpResponse.Data.IsSuccess)
            return new List<TimelineModel>();

        // Stored before the project request, which reads its ids from this plan.
        projectDesignReviewPlan = pdrpResponse.Data.Pdrp;

        var projectResponse = await Mediatr.Send(new GetProjectRequestCommand()
        {
            ProjectId = projectDesignReviewPlan.ProjectId,
            ProjectOwnerId = projectDesignReviewPlan.ProjectOwnerId
        });

        if (!projectResponse.Data.IsSuccess)
            return new List<TimelineModel>();

        project = projectResponse.Data.Project;

        // A null project id is sent as an empty string. A failed lookup only shows a toast; the
        // method goes on and later reads the role from this response.
        var pmAccessResponse =
            await Mediatr.Send(new GetProjectPMAccessRequestCommand()
                { PmId = UserProfile.Id, ProjectId = project.Id ?? string.Empty });
        if (!pmAccessResponse.Data.IsSuccess)
            Toaster.Add("Failed to get pm access record. Please, try again later.", Severity.Error);

        // These three keys are removed before they are added again below, because Dictionary.Add
        // would throw on a key left from an earlier call.
        if (parameters.ContainsKey("ProjectDesignReviewPlan"))
        {
            parameters.Remove("ProjectDesignReviewPlan");
        }

        if (parameters.ContainsKey("Project"))
        {
            parameters.Remove("Project");
        }

        if (parameters.ContainsKey("PmRole"))
        {
            parameters.Remove("PmRole");
        }

        // Builds the six sections only on the first successful load. Index counts up across all
        // sections: the first holds 16 items (0–15), the second 10 (16–25), the two quantification
        // sections 7 each (26–32 and 33–39), Measurements 1 (40) and Results 2 (41–42), for 43
        // items in all.
        if (projectDesignReviewPlan != null && timelineModelList.Count == 0)
        {

            // Items that can show an approve prompt set IsShowApproveIcon when their status is
            // "pending". Items marked IsPM never set it, so in GetTimelineHeaderStatus they count
            // only through their status.
            List<TimelineModel> timelineSection = new List<TimelineModel>();
            timelineSection.Add(new TimelineModel
            {
                Index = index++,
                Status = "info",
                Content = "About Project Interest Note Form",
                PageType = typeof(ProjectDesignReviewPlanAboutView),
                PageTypeName = "onboardingAbout"
            });
            timelineSection.Add(new TimelineModel
            {
                Index = index++,
                Status = projectDesignReviewPlan.ProjectDescription.Status,
                Content = "Project Description",
                PageType = typeof(ProjectDescriptionView),
                PageTypeName = "projectDescription",
                IsShowApproveIcon = projectDesignReviewPlan.ProjectDescription.Status == "pending" ? true : false
            });
            timelineSection.Add(new TimelineModel
            {
                Index = index++,
                Status = projectDesignReviewPlan.ProjectTimeline.ImplementationStatus,
                Content = "Project Timeline - Implementation Timeline",
                PageType = typeof(ProjectTimelineImplementationView),
                PageTypeName = "projectTimelineImplementation",
                IsShowApproveIcon = projectDesignReviewPlan.ProjectTimeline.ImplementationStatus == "pending" ? true : false
            });
            // First IsPM item. It takes its status from the plan but never raises the "isApproved"
            // header state.
            timelineSection.Add(new TimelineModel
            {
                Index = index++,
                Status = projectDesignReviewPlan.ProjectTimeline.MonitoringStatus,
                Content = "Project Timeline - Monitoring Timeline",
                PageType = typeof(ProjectTimelineMonitoringView),
                PageTypeName = "projectTimelineMonitoring",
                IsPM = true
            });
            timelineSection.Add(new TimelineModel
            {
                Index = index++,
                Status = projectDesignReviewPlan.ProjectOwner.Status,
                Content = "Project Owner",
                PageType = typeof(ProjectOwnerView),
                PageTypeName = "projectOwner",
                IsShowApproveIcon = projectDesignReviewPlan.ProjectOwner.Status == "pending" ? true : false
            });
            timelineSection.Add(new TimelineModel
            {
                Index = index++,
                Status = projectDesignReviewPlan.PropertyOwner.Status,
                Content = "Property Owner",
                PageType = typeof(PropertyOwnerView),
                PageTypeName = "propertyOwner",
                IsShowApproveIcon = projectDesignReviewPlan.PropertyOwner.Status == "pending" ? true : false
            });
            timelineSection.Add(new TimelineModel
            {
                Index = index++,
                Status = projectDesignReviewPlan.ProjectManager.Status,
                Content = "Project Manager",
                PageType = typeof(ProjectManagerView),
                PageTypeName = "projectManager",
                IsShowApproveIcon = projectDesignReviewPlan.ProjectManager.Status == "pending" ? true : false
            });
            timelineSection.Add(new TimelineModel
            {
                Index = index++,
                Status = projectDesignReviewPlan.ProjectParties.Status,
                Content = "Project Parties",
                PageType = typeof(ProjectPartiesView),
                PageTypeName = "projectParties",
                IsShowApproveIcon = projectDesignReviewPlan.ProjectParties.Status == "pending" ? true : false
            });
            timelineSection.Add(new TimelineModel
            {
                Index = index++,
                Status = projectDesignReviewPlan.ProjectLocation.Status,
                Content = "Project Location",
                PageType = typeof(ProjectLocationView),
                PageTypeName = "projectLocation",
                IsShowApproveIcon = projectDesignReviewPlan.ProjectLocation.Status == "pending" ? true : false
            });
            timelineSection.Add(new TimelineModel
            {
                Index = index++,
                Status = projectDesignReviewPlan.ProjectArea.OwnershipStatus,
                Content = "Project Area Ownership",
                PageType = typeof(ProjectAreaOwnershipView),
                PageTypeName = "projectAreaOwnership",
                IsShowApproveIcon = projectDesignReviewPlan.ProjectArea.OwnershipStatus == "pending" ? true : false
            });
            timelineSection.Add(new TimelineModel
            {
                Index = index++,
                Status = projectDesignReviewPlan.ProjectArea.BoundariesStatus,
                Content = "Project Area Boundaries",
                PageType = typeof(ProjectAreaBoundariesView),
                PageTypeName = "projectAreaBoundaries",
                IsPM = true
            });
            timelineSection.Add(new TimelineModel
            {
                Index = index++,
                Status = projectDesignReviewPlan.ProjectPriorConditions.Status,
                Content = "Conditions Prior to Project Initiation",
                PageType = typeof(ProjectPriorConditionsView),
                PageTypeName = "projectPriorConditions",
                IsShowApproveIcon = projectDesignReviewPlan.ProjectPriorConditions.Status == "pending" ? true : false
            });
            timelineSection.Add(new TimelineModel
            {
                Index = index++,
                Status = projectDesignReviewPlan.ProjectSdg.Status,
                Content = "Estimated Project SDGs",
                PageType = typeof(ProjectSdgView),
                PageTypeName = "projectSdg",
                IsPM = true
            });
            timelineSection.Add(new TimelineModel
            {
                Index = index++,
                Status = projectDesignReviewPlan.ProjectRegulation.Status,
                Content = "Regulation",
                PageType = typeof(ProjectRegulationView),
                PageTypeName = "projectRegulation",
                IsShowApproveIcon = projectDesignReviewPlan.ProjectRegulation.Status == "pending" ? true : false
            });
            timelineSection.Add(new TimelineModel
            {
                Index = index++,
                Status = projectDesignReviewPlan.ProjectBaselineDetermination.Status,
                Content = "Baseline Scenario Determination",
                PageType = typeof(ProjectBaselineScenarioDeterminationView),
                PageTypeName = "projectBaselineScenarioDetermination",
                IsShowApproveIcon = projectDesignReviewPlan.ProjectBaselineDetermination.Status == "pending" ? true : false
            });
            timelineSection.Add(new TimelineModel
            {
                Index = index++,
                Status = projectDesignReviewPlan.MrvContract.Status,
                Content = "Project Participation Agreement",
                PageType = typeof(MRVContractView),
                PageTypeName = "mrvContract",
                IsShowApproveIcon = projectDesignReviewPlan.MrvContract.Status == "pending" ? true : false
            });

            // The header status is computed here from the items. RefreshList recomputes it for
            // every section after each refresh.
            timelineWithSectionModel.Add(new TimelineWithSectionModel()
            {
                IsShowStatusIcon = true,
                Status = GetTimelineHeaderStatus(timelineSection),
                Content = "Project Description",
                TimelineModels = timelineSection
            });
            // Each section's items are also appended, in order, to the flat list that RefreshList
            // searches. When two PageTypeNames both contain the searched text, the earlier item
            // wins.
            timelineModelList.AddRange(timelineSection);

            // A new list is started for each section; the previous one stays with its section.
            timelineSection = new List<TimelineModel>();
            timelineSection.Add(new TimelineModel
            {
                Index = index++,
                Status = projectDesignReviewPlan.RelationWithRegenerativeAg.Status,
                Content = "Farmer’s relationship with regenerative agriculture practices",
                PageType = typeof(ProjectRelationWithRegenerativeAgView),
                PageTypeName = "projectRelationWithRegenerativeAg",
                IsShowApproveIcon = projectDesignReviewPlan.RelationWithRegenerativeAg.Status == "pending" ? true : false
            });
            timelineSection.Add(new TimelineModel
            {
                Index = index++,
                Status = projectDesignReviewPlan.InvestmentAnalysis.Status,
                Content = "Farmer investment/financial analysis",
                PageType = typeof(ProjectInvestmentAnalysisView),
                PageTypeName = "projectInvestmentAnalysis",
                IsShowApproveIcon = projectDesignReviewPlan.InvestmentAnalysis.Status == "pending" ? true : false
            });
            timelineSection.Add(new TimelineModel
            {
                Index = index++,
                Status = projectDesignReviewPlan.ManagingDataQuality.Status,
                Content = "Project Managing Data Quality",
                PageType = typeof(ProjectManagingDataQualityView),
                PageTypeName = "projectManagingDataQualityView",
                IsShowApproveIcon = projectDesignReviewPlan.ManagingDataQuality.Status == "pending" ? true : false
            });
            timelineSection.Add(new TimelineModel
            {
                Index = index++,
                Status = projectDesignReviewPlan.RegionRegenerativeAgProfile.Status,
                Content = "Most regenerative farming profile in the region",
                PageType = typeof(ProjectRegionRegenerativeAgProfileView),
                PageTypeName = "projectRegionRegenerativeAgProfile",
                IsPM = true
            });
            timelineSection.Add(new TimelineModel
            {
                Index = index++,
                Status = projectDesignReviewPlan.ProjectActivityMonitoring.Status,
                Content = "Project Activity Monitoring",
                PageType = typeof(ProjectActivityMonitoringView),
                PageTypeName = "projectActivityMonitoringView",
                IsPM = true
            });
            timelineSection.Add(new TimelineModel
            {
                Index = index++,
                Status = projectDesignReviewPlan.GhgSsrForMonitoring.Status,
                Content = "Selecting GHG SSRs for Monitoring",
                PageType = typeof(ProjectGhgSsrForMonitoringView),
                PageTypeName = "projectGhgSsrForMonitoring",
                IsPM = true
            });
            timelineSection.Add(new TimelineModel
            {
                Index = index++,
                Status = projectDesignReviewPlan.BaselineGhgSsr.Status,
                Content = "GHG SSRs relevant to the Baseline Scenario",
                PageType = typeof(ProjectBaselineGhgSsrView),
                PageTypeName = "projectBaselineGhgSsr",
                IsPM = true
            });
            timelineSection.Add(new TimelineModel
            {
                Index = index++,
                Status = projectDesignReviewPlan.RiskAssessment.Status,
                Content = "Project Risk Assessment",
                PageType = typeof(ProjectRiskAssessmentView),
                PageTypeName = "projectRiskAssessment",
                IsPM = true
            });
            timelineSection.Add(new TimelineModel
            {
                Index = index++,
                Status = projectDesignReviewPlan.BarrierAssessment.Status,
                Content = "Barrier Assessment",
                PageType = typeof(ProjectBarrierAssessmentView),
                PageTypeName = "projectBarrierAssessment",
                IsPM = true
            });
            timelineSection.Add(new TimelineModel
            {
                Index = index++,
                Status = projectDesignReviewPlan.Leakage.Status,
                Content = "Leakage",
                PageType = typeof(LeakageView),
                PageTypeName = "leakageView",
                IsPM = true
            });


            timelineWithSectionModel.Add(new TimelineWithSectionModel()
            {
                IsShowStatusIcon = true,
                Status = GetTimelineHeaderStatus(timelineSection),
                Content = "Project Design & Review Plan",
                TimelineModels = timelineSection
            });
            timelineModelList.AddRange(timelineSection);

            timelineSection = new List<TimelineModel>();
            // This section and the next both start with an info item that reuses the
            // "onboardingAbout" name of item 0. A lookup by that name therefore finds item 0
            // first.
            timelineSection.Add(new TimelineModel
            {
                Index = index++,
                Status = "info",
                Content = "About This Section",
                PageType = typeof(ProjectDesignReviewPlanAboutView),
                PageTypeName = "onboardingAbout"
            });
            // Quantification items are fixed at "approved" and carry GHG record counts. Their
            // Content text is also the type key passed to GetBaselineGhgCount, and RefreshList
            // passes it again when it refreshes the counts.
            timelineSection.Add(new TimelineModel
            {
                Index = index++,
                Status = "approved",
                Content = "Crop",
                PageType = typeof(BaselineCropQuantificationView),
                PageTypeName = "baselineCropQuantification",
                IsShowGHGCount = true,
                GHGCounts = GetBaselineGhgCount("Crop")
            });
            timelineSection.Add(new TimelineModel
            {
                Index = index++,
                Status = "approved",
                Content = "Rice",
                PageType = typeof(BaselineRiceQuantificationView),
                PageTypeName = "baselineRiceQuantification",
                IsShowGHGCount = true,
                GHGCounts = GetBaselineGhgCount("Rice")
            });
            timelineSection.Add(new TimelineModel
            {
                Index = index++,
                Status = "approved",
                Content = "Potato",
                PageType = typeof(BaselinePotatoQuantificationView),
                PageTypeName = "baselinePotatoQuantification",
                IsShowGHGCount = true,
                GHGCounts = GetBaselineGhgCount("Potato")
            });
            timelineSection.Add(new TimelineModel
            {
                Index = index++,
                Status = "approved",
                Content = "Dairy",
                PageType = typeof(BaselineDairyQuantificationView),
                PageTypeName = "baselineDairyQuantification",
                IsShowGHGCount = true,
                GHGCounts = GetBaselineGhgCount("Dairy")
            });
            timelineSection.Add(new TimelineModel
            {
                Index = index++,
                Status = "approved",
                Content = "Beef",
                PageType = typeof(BaselineBeefQuantificationView),
                PageTypeName = "baselineBeefQuantification",
                IsShowGHGCount = true,
                GHGCounts = GetBaselineGhgCount("Beef")
            });
            timelineSection.Add(new TimelineModel
            {
                Index = index++,
                Status = "approved",
                Content = "Other Livestock",
                PageType = typeof(BaselineLivestockQuantificationView),
                PageTypeName = "baselineLivestockQuantification",
                IsShowGHGCount = true,
                GHGCounts = GetBaselineGhgCount("Other Livestock")
            });

            // The quantification, Measurements and Results sections have no header badge and get
            // no status here. RefreshList still fills their Status, which the render ignores.
            timelineWithSectionModel.Add(new TimelineWithSectionModel()
            {
                IsShowStatusIcon = false,
                Content = "Quantifying Baseline GHG",
                TimelineModels = timelineSection
            });
            timelineModelList.AddRange(timelineSection);

            timelineSection = new List<TimelineModel>();
            timelineSection.Add(new TimelineModel
            {
                Index = index++,
                Status = "info",
                Content = "About This Section",
                PageType = typeof(ProjectDesignReviewPlanAboutView),
                PageTypeName = "onboardingAbout"
            });
            timelineSection.Add(new TimelineModel
            {
                Index = index++,
                Status = "approved",
                Content = "Crop",
                PageType = typeof(ProjectCropQuantificationView),
                PageTypeName = "projectCropQuantification",
                IsShowGHGCount = true,
                GHGCounts = GetProjectGhgCount("Crop")
            });
            timelineSection.Add(new TimelineModel
            {
                Index = index++,
                Status = "approved",
                Content = "Rice",
                PageType = typeof(ProjectRiceQuantificationView),
                PageTypeName = "projectRiceQuantification",
                IsShowGHGCount = true,
                GHGCounts = GetProjectGhgCount("Rice")
            });
            timelineSection.Add(new TimelineModel
            {
                Index = index++,
                Status = "approved",
                Content = "Potato",
                PageType = typeof(ProjectPotatoQuantificationView),
                PageTypeName = "projectPotatoQuantification",
                IsShowGHGCount = true,
                GHGCounts = GetProjectGhgCount("Potato")
            });
            timelineSection.Add(new TimelineModel
            {
                Index = index++,
                Status = "approved",
                Content = "Dairy",
                PageType = typeof(ProjectDairyQuantificationView),
                PageTypeName = "projectDairyQuantification",
                IsShowGHGCount = true,
                GHGCounts = GetProjectGhgCount("Dairy")
            });
            timelineSection.Add(new TimelineModel
            {
                Index = index++,
                Status = "approved",
                Content = "Beef",
                PageType = typeof(ProjectBeefQuantificationView),
                PageTypeName = "projectBeefQuantification",
                IsShowGHGCount = true,
                GHGCounts = GetProjectGhgCount("Beef")
            });
            timelineSection.Add(new TimelineModel
            {
                Index = index++,
                Status = "approved",
                Content = "Other Livestock",
                PageType = typeof(ProjectLivestockQuantificationView),
                PageTypeName = "projectOtherLivestockQuantification",
                IsShowGHGCount = true,
                GHGCounts = GetProjectGhgCount("Other Livestock")
            });

            timelineWithSectionModel.Add(new TimelineWithSectionModel()
            {
                IsShowStatusIcon = false,
                Content = "Quantifying Project GHG",
                TimelineModels = timelineSection
            });
            timelineModelList.AddRange(timelineSection);

            timelineSection = new List<TimelineModel>();
            timelineSection.Add(new TimelineModel
            {
                Index = index++,
                Status = "approved",
                Content = "Baseline Measurement",
                PageType = typeof(MeasurementView),
                PageTypeName = "MeasurementView"
            });
            timelineWithSectionModel.Add(new TimelineWithSectionModel()
            {
                IsShowStatusIcon = false,
                Content = "Measurements",
                TimelineModels = timelineSection
            });
            timelineModelList.AddRange(timelineSection);

            timelineSection = new List<TimelineModel>();
            timelineSection.Add(new TimelineModel
            {
                Index = index++,
                Status = "approved",
                Content = "Summary & Claim",
                PageType = typeof(SummaryAndClaimView),
                PageTypeName = "summaryAndClaimView"
            });
            timelineSection.Add(new TimelineModel
            {
                Index = index++,
                Status = "approved",
                Content = "Carbon Intensity Score",
                PageType = typeof(CarbonIntensityScoreView),
                PageTypeName = "carbonIntensityScoreView",
                IsPM = true
            });
            timelineWithSectionModel.Add(new TimelineWithSectionModel()
            {
                IsShowStatusIcon = false,
                Content = "Results",
                TimelineModels = timelineSection
            });
            timelineModelList.AddRange(timelineSection);
            timelineSection = new List<TimelineModel>();
        }

        // Runs only with a loaded plan. The plan, the project and the manager's role become
        // parameters of whichever form is shown.
        if (projectDesignReviewPlan != null)
        {
            parameters.Add("ProjectDesignReviewPlan", projectDesignReviewPlan);
            parameters.Add("Project", project);
            parameters.Add("PmRole", pmAccessResponse.Data.ProjectPMAccess.PmRole);
        }
        
        // Re-renders with the reloaded plan even when the menu was not rebuilt.
        StateHasChanged();
        return timelineModelList;
    }

    // derive a section header's status from the statuses of its timeline items
    private string GetTimelineHeaderStatus(List<TimelineModel> timelineModels)
    {
        // The order of checks is fixed. Any item flagged for approval gives "isApproved";
        // otherwise any "pending" status gives "isPending"; otherwise all items "approved" or
        // "info" give "approved"; otherwise the result is empty. Example: statuses info, approved
        // and a flagged pending give "isApproved"; the same with an unflagged IsPM pending give
        // "isPending"; info and approved only give "approved".
        bool isApprovePending = timelineModels.Any(c => c.IsShowApproveIcon);
        bool isPending = timelineModels.Any(c => c.Status == "pending");
        // An empty item list counts as completed, since 0 equals 0.
        bool isCompleted = timelineModels.Count() == timelineModels.Count(c => c.Status == "approved" || c.Status == "info");

        if (isApprovePending)
        {
            return "isApproved";
        }
        else if (isPending)
        {
            return "isPending";
        }
        else if (isCompleted)
        {
            return "approved";
        }
        else
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Reloads the data, forwards the optional GHG id and form and action values, picks the
    /// component for PageType, then refreshes item and header statuses. The order matters: the
    /// search needs the reloaded item list, and the headers are computed after
    /// UpdatePDRPTimelineStatuses so they follow the item statuses that call leaves.
    /// </summary>
    private async Task RefreshList()
    {
        // With no PageType nothing is reloaded or changed. This also holds for refresh requests
        // while on the bare plan address.
        if (string.IsNullOrEmpty(PageType)) return;

        await GetTimelineModelList();

        var timeline = new TimelineModel();
        // The GHG record id is passed to the form once. Opening another item from the menu removes it.
        if (!string.IsNullOrEmpty(Action) && !string.IsNullOrEmpty(GhgId) && !parameters.ContainsKey("GhgId"))
            parameters.Add("GhgId", GhgId);

        // Form and Action go only to the summary form, and only when both route values are
        // present. They are added once and stay until OnOpenForm removes them. Example:
        // /pdrp/p/d/summaryAndClaimView/f/a adds Form "f" and Action "a"; the same address with
        // projectRiskAssessment adds neither.
        if (!string.IsNullOrEmpty(Action) && PageType == "summaryAndClaimView" && !string.IsNullOrEmpty(Form) &&
            !parameters.ContainsKey("Form") && !parameters.ContainsKey("Action"))
        {
            parameters.Add("Form", Form);
            parameters.Add("Action", Action);
        }


        // An "onboardingAbout" address picks item 0, the first item with that name.
        if (string.IsNullOrEmpty(PageType) || PageType == "onboardingAbout")
            timeline =
                timelineModelList.FirstOrDefault(c => c.PageTypeName.Contains("onboardingAbout"));
        else
        {
            // Ordinal, case-sensitive substring match: the first item in menu order whose
            // PageTypeName contains PageType wins. Example: "projectTimeline" would match
            // "projectTimelineImplementation" before "projectTimelineMonitoring". With no match,
            // component keeps its current type.
            timeline =
                timelineModelList.FirstOrDefault(c =>
                    c.PageTypeName.Contains(PageType));

            if (timeline != null)
            {
                // Counts are re-read from the reloaded plan. The baseline or project side is
                // chosen by whether the current address contains "/baseline". Example: an address
                // ending in baselineRiceQuantification calls GetBaselineGhgCount("Rice"); one
                // ending in projectRiceQuantification calls GetProjectGhgCount("Rice").
                if (timeline.IsShowGHGCount)
                {
                    if (NavigationManager.Uri.Contains("/baseline"))
                        timeline.GHGCounts = GetBaselineGhgCount(timeline.Content);
                    else
                        timeline.GHGCounts = GetProjectGhgCount(timeline.Content);
                }


                // Only the view type comes from the matched item; the parameters dictionary is
                // shared by every view.
                component = timeline.PageType;
            }
        }

        // Hands the reloaded plan to UpdatePDRPTimelineStatuses on the section list. The header
        // loop below works from the item statuses it leaves.
        timelineWithSectionModel.UpdatePDRPTimelineStatuses(projectDesignReviewPlan);

        foreach (var item in timelineWithSectionModel)
        {
            item.Status = GetTimelineHeaderStatus(item.TimelineModels);
        }

        // Re-renders so the new component, counts and header badges show.
        StateHasChanged();
    }

    /// <summary>
    /// Menu click handler; items with an empty PageTypeName do nothing. It clears IsActive on every
    /// other active item in all sections and stores the item's PageTypeName as PageType. It drops
    /// the GhgId, Form and Action entries so the new form doesn't receive values meant for the
    /// previous one. Then it navigates to the short /pdrp/{partitionId}/{pdrpId}/{pageType}
    /// address.
    /// </summary>
    private async void OnOpenForm(TimelineModel timelineModel)
    {
        if (!string.IsNullOrEmpty(timelineModel.PageTypeName))
        {
            foreach (TimelineWithSectionModel item in timelineWithSectionModel)
            {
                // The clicked item's own IsActive is left as it is.
                item.TimelineModels.Where(a => a.IsActive && a.PageTypeName != timelineModel.PageTypeName).ToList()
                    .ForEach(s => s.IsActive = false);
            }

            PageType = timelineModel.PageTypeName;
            parameters.Remove("GhgId");
            parameters.Remove("Form");
            parameters.Remove("Action");
            // Client-side navigation that adds a history entry, since forceLoad and replace are
            // both false.
            NavigationManager.NavigateTo($"/pdrp/{PartitionId}/{PdrpId}/{PageType}", false,
                false);
            // The view is switched here directly. In this class the form is picked from the
            // address only in RefreshList, which runs at initialization or on a refresh request.
            component = timelineModel.PageType;
            // Calls the JavaScript function ScrollToTop after the switch.
            await JsRuntime.InvokeVoidAsync("ScrollToTop");
        }
    }

    /// <summary>
    /// Maps "inProgress", "pending" and "approved" to their own icon path strings. Any other
    /// status, including null, gives an empty string.
    /// </summary>
    private string IconForStatus(string status)
    {
        return status switch
        {
            "inProgress" => "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 6.41L17.59 5 12 10.59 6.41 5 5 6.41 10.59 12 5 17.59 6.41 19 12 13.41 17.59 19 19 17.59 13.41 12z\"/>",
            "pending" => "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M9 16.17L4.83 12l-1.42 1.41L9 19 21 7l-1.41-1.41z\"/>",
            "approved" => "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm-2 15-5-5 1.41-1.41L10 14.17l7.59-7.59L19 8l-9 9z\"/>",
            _ => "",
        };
    }

    /// <summary>
    /// Counts baseline GHG records for one type, keyed by the item's Content text. With UseAverage
    /// set the list holds one count, of AverageGhg; otherwise it holds three, for Year1, Year2 and
    /// Year3 in that order. Example: UseAverage false with 3, 2 and 0 records gives [3, 2, 0]. An
    /// unknown type such as "Measurement" gives an empty list.
    /// </summary>
    private List<int> GetBaselineGhgCount(string type)
    {
        var result = new List<int>();

        switch (type)
        {
            case "Crop":
                {
                    if (projectDesignReviewPlan.BaselineGhgQuantification.Crop.UseAverage)
                    {
                        result.Add(projectDesignReviewPlan.BaselineGhgQuantification.Crop.AverageGhg.Count());
                    }
                    else
                    {
                        result.Add(projectDesignReviewPlan.BaselineGhgQuantification.Crop.Year1.Count());
                        result.Add(projectDesignReviewPlan.BaselineGhgQuantification.Crop.Year2.Count());
                        result.Add(projectDesignReviewPlan.BaselineGhgQuantification.Crop.Year3.Count());
                    }
                    break;
                }

            case "Beef":
                {
                    if (projectDesignReviewPlan.BaselineGhgQuantification.Beef.UseAverage)
                    {
                        result.Add(projectDesignReviewPlan.BaselineGhgQuantification.Beef.AverageGhg.Count());
                    }
                    else
                    {
                        result.Add(projectDesignReviewPlan.BaselineGhgQuantification.Beef.Year1.Count());
                        result.Add(projectDesignReviewPlan.BaselineGhgQuantification.Beef.Year2.Count());
                        result.Add(projectDesignReviewPlan.BaselineGhgQuantification.Beef.Year3.Count());
                    }
                    break;
                }

            case "Rice":
                {
                    if (projectDesignReviewPlan.BaselineGhgQuantification.Rice.UseAverage)
                    {
                        result.Add(projectDesignReviewPlan.BaselineGhgQuantification.Rice.AverageGhg.Count());
                    }
                    else
                    {
                        result.Add(projectDesignReviewPlan.BaselineGhgQuantification.Rice.Year1.Count());
                        result.Add(projectDesignReviewPlan.BaselineGhgQuantification.Rice.Year2.Count());
                        result.Add(projectDesignReviewPlan.BaselineGhgQuantification.Rice.Year3.Count());
                    }
                    break;
                }

            case "Potato":
                {
                    if (projectDesignReviewPlan.BaselineGhgQuantification.Potato.UseAverage)
                    {
                        result.Add(projectDesignReviewPlan.BaselineGhgQuantification.Potato.AverageGhg.Count());
                    }
                    else
                    {
                        result.Add(projectDesignReviewPlan.BaselineGhgQuantification.Potato.Year1.Count());
                        result.Add(projectDesignReviewPlan.BaselineGhgQuantification.Potato.Year2.Count());
                        result.Add(projectDesignReviewPlan.BaselineGhgQuantification.Potato.Year3.Count());
                    }
                    break;
                }

            case "Dairy":
                {
                    if (projectDesignReviewPlan.BaselineGhgQuantification.Dairy.UseAverage)
                    {
                        result.Add(projectDesignReviewPlan.BaselineGhgQuantification.Dairy.AverageGhg.Count());
                    }
                    else
                    {
                        result.Add(projectDesignReviewPlan.BaselineGhgQuantification.Dairy.Year1.Count());
                        result.Add(projectDesignReviewPlan.BaselineGhgQuantification.Dairy.Year2.Count());
                        result.Add(projectDesignReviewPlan.BaselineGhgQuantification.Dairy.Year3.Count());
                    }
                    break;
                }

            // The key contains a space here, matching the item's Content text "Other Livestock".
            case "Other Livestock":
                {
                    if (projectDesignReviewPlan.BaselineGhgQuantification.OtherLivestock.UseAverage)
                    {
                        result.Add(projectDesignReviewPlan.BaselineGhgQuantification.OtherLivestock.AverageGhg.Count());
                    }
                    else
                    {
                        result.Add(projectDesignReviewPlan.BaselineGhgQuantification.OtherLivestock.Year1.Count());
                        result.Add(projectDesignReviewPlan.BaselineGhgQuantification.OtherLivestock.Year2.Count());
                        result.Add(projectDesignReviewPlan.BaselineGhgQuantification.OtherLivestock.Year3.Count());
                    }
                    break;
                }

            default:
                break;
        }

        return result;
    }

    /// <summary>
    /// Project-side counterpart. A known type gives a single count of its Ghg records, for example
    /// [4] for four crop records; an unknown type gives an empty list.
    /// </summary>
    private List<int> GetProjectGhgCount(string type)
    {
        var result = new List<int>();

        switch (type)
        {
            case "Crop":
                {
                    result.Add(projectDesignReviewPlan.ProjectGhgQuantification.Crop.Ghg.Count());
                    break;
                }

            case "Beef":
                {
                    result.Add(projectDesignReviewPlan.ProjectGhgQuantification.Beef.Ghg.Count());
                    break;
                }

            case "Rice":
                {
                    result.Add(projectDesignReviewPlan.ProjectGhgQuantification.Rice.Ghg.Count());
                    break;
                }

            case "Potato":
                {
                    result.Add(projectDesignReviewPlan.ProjectGhgQuantification.Potato.Ghg.Count());
                    break;
                }

            case "Dairy":
                {
                    result.Add(projectDesignReviewPlan.ProjectGhgQuantification.Dairy.Ghg.Count());
                    break;
                }

            case "Other Livestock":
                {
                    result.Add(projectDesignReviewPlan.ProjectGhgQuantification.OtherLivestock.Ghg.Count());
                    break;
                }

            default:
                break;
        }

        return result;
    }
}
