/*
 * Saves the plan's GHG years: each method first sets the value on the in-memory plan, then sends
 * an EditPdrpRequestCommand whose section path names just that property in camelCase.
 * GetActiveYear turns a year label into a tab index, e.g. "Year 3" gives 3 − 1 = 2; a label with
 * no number after "Year " throws.
 */
using BrideNex.Commons.Client.Commands;

namespace BrideNex.Commons.Client.Shared.Projects;

public partial class BasePDRPChangeRecord
{
    /// <summary>
    /// Stores the plan's three baseline years.
    /// </summary>
    protected async Task OnBaselineYearsChange(int[] years, bool useAverage)
    {
        // Set before the send, so any component reading this plan object shows the new years
        // without a reload.
        ProjectDesignReviewPlan.BaselineGhgQuantification.BaselineYears = years;
        await Mediatr.Send(new EditPdrpRequestCommand
        {
            Id = ProjectDesignReviewPlan.Id,
            PartitionId = ProjectDesignReviewPlan.ProjectPeriodId,
            Data = new KeyValuePair<string, object>("BaselineYears", years),
            Section = "baselineGhgQuantification/baselineYears",
        });
    }

    /// <summary>
    /// Stores the plan's project year.
    /// </summary>
    protected async Task OnProjectYearsChange(int year)
    {
        ProjectDesignReviewPlan.ProjectGhgQuantification.ProjectYear = year;
        await Mediatr.Send(new EditPdrpRequestCommand
        {
            Id = ProjectDesignReviewPlan.Id,
            PartitionId = ProjectDesignReviewPlan.ProjectPeriodId,
            Data = new KeyValuePair<string, object>("ProjectYear", year),
            Section = "projectGhgQuantification/projectYear",
        });
    }

    /// <summary>
    /// The tab index of a year label: "Year 1" is 0.
    /// </summary>
    protected static int GetActiveYear(string year) => int.Parse(year["Year ".Length..]) - 1;
}
