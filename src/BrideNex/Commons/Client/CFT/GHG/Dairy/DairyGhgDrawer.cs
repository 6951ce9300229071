/*
 * Ties the shared GHG drawer to dairy. The plan's dairy baseline and project quantifications hold
 * the entries, and Prepare passes an entry to PrepareEntry before the drawer is shown.
 */
using BrideNex.Commons.Client.CFT.GHG.Shared;
using Zaldetor.Model.CFT.Dairys;
using Zaldetor.Model.CFT.Misc;
using Zaldetor.Model.Projects.PDRP.GHG;

namespace BrideNex.Commons.Client.CFT.GHG.Dairy;

public class DairyGhgDrawer : GhgDrawer<DairyGhg>
{
    /// <summary>
    /// With "Dairy", a save sends the key "BaselineDairyQuantification" or
    /// "ProjectDairyQuantification" and the section ".../dairy". The address segment is "dairy".
    /// </summary>
    protected override string Commodity => "Dairy";

    protected override BaselineQuantification<DairyGhg> Baseline => ProjectDesignReviewPlan.BaselineGhgQuantification.Dairy;

    protected override ProjectQuantification<DairyGhg> Project => ProjectDesignReviewPlan.ProjectGhgQuantification.Dairy;

    /// <summary>
    /// The result the drawer shows for an entry.
    /// </summary>
    protected override GhgResult ResultOf(DairyGhg ghg) => ghg.DairyResult;

    public void Prepare(DairyGhg ghg, string title, string baseComponent, string id = null, bool useDefaultBaseUri = false) =>
        PrepareEntry(ghg, title, baseComponent, id, useDefaultBaseUri);
}
