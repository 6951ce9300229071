/*
 * Ties the shared GHG drawer to beef. The plan's beef baseline and project quantifications are
 * where an entry is stored, and Prepare passes the entry to PrepareEntry before the drawer is
 * shown.
 */
using BrideNex.Commons.Client.CFT.GHG.Shared;
using Zaldetor.Model.CFT.Beefs;
using Zaldetor.Model.CFT.Misc;
using Zaldetor.Model.Projects.PDRP.GHG;

namespace BrideNex.Commons.Client.CFT.GHG.Beef;

public class BeefGhgDrawer : GhgDrawer<BeefGhg>
{
    /// <summary>
    /// With "Beef", a save sends the key "BaselineBeefQuantification" or
    /// "ProjectBeefQuantification" and the section ".../beef". The default address segment is
    /// "beef".
    /// </summary>
    protected override string Commodity => "Beef";

    /// <summary>
    /// Read from the plan parameter on every access, so Store updates the lists of whichever plan
    /// the drawer has at that moment.
    /// </summary>
    protected override BaselineQuantification<BeefGhg> Baseline => ProjectDesignReviewPlan.BaselineGhgQuantification.Beef;

    protected override ProjectQuantification<BeefGhg> Project => ProjectDesignReviewPlan.ProjectGhgQuantification.Beef;

    protected override GhgResult ResultOf(BeefGhg ghg) => ghg.BeefResult;

    public void Prepare(BeefGhg ghg, string title, string baseComponent, string id = null, bool useDefaultBaseUri = false) =>
        PrepareEntry(ghg, title, baseComponent, id, useDefaultBaseUri);
}
