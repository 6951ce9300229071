/*
 * Ties the shared GHG drawer to rice. Besides the plan's rice lists and result, it supplies the
 * entry's RiceData as its crop data.
 */
using BrideNex.Commons.Client.CFT.GHG.Shared;
using Zaldetor.Model.CFT.Rices;
using Zaldetor.Model.CFT.Misc;
using Zaldetor.Model.Projects.PDRP.GHG;

namespace BrideNex.Commons.Client.CFT.GHG.Rice;

public class RiceGhgDrawer : GhgDrawer<RiceGhg>
{
    /// <summary>
    /// With "Rice", a save sends the key "BaselineRiceQuantification" or
    /// "ProjectRiceQuantification", the section ".../rice" and the address segment "rice".
    /// </summary>
    protected override string Commodity => "Rice";

    protected override BaselineQuantification<RiceGhg> Baseline => ProjectDesignReviewPlan.BaselineGhgQuantification.Rice;

    protected override ProjectQuantification<RiceGhg> Project => ProjectDesignReviewPlan.ProjectGhgQuantification.Rice;

    protected override GhgResult ResultOf(RiceGhg ghg) => ghg.RiceResult;

    protected override CropData CropOf(RiceGhg ghg) => ghg.RiceData;

    /// <summary>
    /// fieldName goes in as the base component, so it sets both the page address and whether Store
    /// writes to the baseline lists.
    /// </summary>
    public void Prepare(RiceGhg ghg, string title, string fieldName, string id = null, bool useDefaultBaseUri = false) =>
        PrepareEntry(ghg, title, fieldName, id, useDefaultBaseUri);
}
