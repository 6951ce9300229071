/*
 * Updates the plan's section menu in place. Each menu item's page type name is mapped to the
 * status of the matching part of the plan, and the approve icon is derived from that status.
 */
using BrideNex.Commons.Client.Shared.Misc;
using Zaldetor.Model.Projects.PDRP;

namespace BrideNex.Commons.Client.Extensions;

public static class PdrpTimelineExtensions
{
    /// <summary>
    /// Brings the menu items of the plan's sections up to date with the plan: each item's status, and the approve
    /// icon of the sections the manager approves (not of those he fills in himself).
    /// </summary>
    public static void UpdatePDRPTimelineStatuses(this List<TimelineWithSectionModel> sections, ProjectDesignReviewPlan plan)
    {
        // Keys are the menu items' PageTypeName values. A key that no item uses does nothing, and
        // an item whose name is missing here keeps its status and icon untouched. Adding a section
        // to the menu therefore needs a matching entry here.
        var statuses = new Dictionary<string, string>
        {
            ["projectDescription"] = plan.ProjectDescription.Status,
            ["projectTimelineImplementation"] = plan.ProjectTimeline.ImplementationStatus,
            ["projectTimelineMonitoring"] = plan.ProjectTimeline.MonitoringStatus,
            ["projectOwner"] = plan.ProjectOwner.Status,
            ["propertyOwner"] = plan.PropertyOwner.Status,
            ["projectManager"] = plan.ProjectManager.Status,
            ["projectParties"] = plan.ProjectParties.Status,
            ["projectLocation"] = plan.ProjectLocation.Status,
            ["projectAreaOwnership"] = plan.ProjectArea.OwnershipStatus,
            ["projectAreaBoundaries"] = plan.ProjectArea.BoundariesStatus,
            ["projectPriorConditions"] = plan.ProjectPriorConditions.Status,
            ["projectSdg"] = plan.ProjectSdg.Status,
            ["projectRegulation"] = plan.ProjectRegulation.Status,
            ["projectBaselineScenarioDetermination"] = plan.ProjectBaselineDetermination.Status,
            ["mrvContract"] = plan.MrvContract.Status,
            ["projectRelationWithRegenerativeAg"] = plan.RelationWithRegenerativeAg.Status,
            ["projectInvestmentAnalysis"] = plan.InvestmentAnalysis.Status,
            ["projectManagingDataQualityView"] = plan.ManagingDataQuality.Status,
            ["projectRegionRegenerativeAgProfile"] = plan.RegionRegenerativeAgProfile.Status,
            ["projectActivityMonitoringView"] = plan.ProjectActivityMonitoring.Status,
            ["projectGhgSsrForMonitoring"] = plan.GhgSsrForMonitoring.Status,
            ["projectBaselineGhgSsr"] = plan.BaselineGhgSsr.Status,
            ["projectRiskAssessment"] = plan.RiskAssessment.Status,
            ["projectBarrierAssessment"] = plan.BarrierAssessment.Status,
            ["leakageView"] = plan.Leakage.Status,
        };
        // Items are taken from every section in the list, so two items with the same page type
        // name, in different sections, both get the same status.
        foreach (var item in sections.SelectMany(s => s.TimelineModels).Where(i => statuses.ContainsKey(i.PageTypeName)))
        {
            item.Status = statuses[item.PageTypeName];
            // Shown only for items the manager doesn't fill in himself, and only while their
            // status is exactly "pending". For example, "pending" on a non-manager item shows the
            // icon, "approved" hides it, and items with IsPM always have it hidden.
            item.IsShowApproveIcon = !item.IsPM && item.Status == "pending";
        }
    }
}
