/*
 * Ties the shared GHG drawer to potatoes. Besides the plan's potato lists and result, it supplies
 * the entry's crop data, which the base class leaves null.
 */
using BrideNex.Commons.Client.CFT.GHG.Shared;
using Zaldetor.Model.CFT.Potatos;
using Zaldetor.Model.CFT.Misc;
using Zaldetor.Model.Projects.PDRP.GHG;

namespace BrideNex.Commons.Client.CFT.GHG.Potato;

public class PotatoGhgDrawer : GhgDrawer<PotatoGhg>
{
    /// <summary>
    /// With "Potato", a save sends the key "BaselinePotatoQuantification" or
    /// "ProjectPotatoQuantification" and the section ".../potato".
    /// </summary>
    protected override string Commodity => "Potato";

    protected override BaselineQuantification<PotatoGhg> Baseline => ProjectDesignReviewPlan.BaselineGhgQuantification.Potato;

    protected override ProjectQuantification<PotatoGhg> Project => ProjectDesignReviewPlan.ProjectGhgQuantification.Potato;

    protected override GhgResult ResultOf(PotatoGhg ghg) => ghg.PotatoResult;

    /// <summary>
    /// Overrides the base default of null with the entry's PotatoData.
    /// </summary>
    protected override CropData CropOf(PotatoGhg ghg) => ghg.PotatoData;

    public void Prepare(PotatoGhg ghg, string title, string baseComponent, string id = null, bool useDefaultBaseUri = false) =>
        PrepareEntry(ghg, title, baseComponent, id, useDefaultBaseUri);
}
