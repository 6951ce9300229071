/*
 * Ties the shared GHG drawer to crops. The plan's crop baseline and project quantifications hold
 * the entries, and Prepare passes an entry to PrepareEntry before the drawer is shown.
 */
using BrideNex.Commons.Client.CFT.GHG.Shared;
using Zaldetor.Model.CFT.Crops;
using Zaldetor.Model.CFT.Misc;
using Zaldetor.Model.Projects.PDRP.GHG;

namespace BrideNex.Commons.Client.CFT.GHG.Crop;

public class CropGhgDrawer : GhgDrawer<CropGhg>
{
    /// <summary>
    /// With "Crop", a save sends the key "BaselineCropQuantification" or
    /// "ProjectCropQuantification" and the section ".../crop". The address segment is "crop".
    /// </summary>
    protected override string Commodity => "Crop";

    protected override BaselineQuantification<CropGhg> Baseline => ProjectDesignReviewPlan.BaselineGhgQuantification.Crop;

    protected override ProjectQuantification<CropGhg> Project => ProjectDesignReviewPlan.ProjectGhgQuantification.Crop;

    protected override GhgResult ResultOf(CropGhg ghg) => ghg.CropResult;

    /// <summary>
    /// BaseComponent becomes the drawer's base component. A value starting with "baseline" makes
    /// Store write to the baseline lists.
    /// </summary>
    public void Prepare(CropGhg ghg, string title, string BaseComponent, string id = null, bool useDefaultBaseUri = false) =>
        PrepareEntry(ghg, title, BaseComponent, id, useDefaultBaseUri);
}
