/*
 * Ties the shared GHG drawer to other livestock. Unlike the other commodities, it fixes the title
 * and uses a shorter address segment than its data names.
 */
using BrideNex.Commons.Client.CFT.GHG.Shared;
using Zaldetor.Model.CFT.OtherLivestock;
using Zaldetor.Model.CFT.Misc;
using Zaldetor.Model.Projects.PDRP.GHG;

namespace BrideNex.Commons.Client.CFT.GHG.Livestock;

public class LivestockGhgDrawer : GhgDrawer<OtherLivestockGhg>
{
    /// <summary>
    /// With "OtherLivestock", a save sends the key "BaselineOtherLivestockQuantification" and the
    /// section ".../otherLivestock", because only the first letter is lowered.
    /// </summary>
    protected override string Commodity => "OtherLivestock";

    protected override BaselineQuantification<OtherLivestockGhg> Baseline => ProjectDesignReviewPlan.BaselineGhgQuantification.OtherLivestock;

    protected override ProjectQuantification<OtherLivestockGhg> Project => ProjectDesignReviewPlan.ProjectGhgQuantification.OtherLivestock;

    protected override GhgResult ResultOf(OtherLivestockGhg ghg) => ghg.OtherLivestockResult;

    /// <summary>
    /// Without this override the address would end in "otherlivestock/...".
    /// </summary>
    protected override string UriSegment => "livestock";

    /// <summary>
    /// Takes no title: every other-livestock drawer gets the same one.
    /// </summary>
    public void Prepare(OtherLivestockGhg ghg, string baseComponent, string id = null, bool useDefaultBaseUri = false) =>
        PrepareEntry(ghg, "Other Livestock Quantification", baseComponent, id, useDefaultBaseUri);
}
