/*
 * Holds a design and review plan's greenhouse-gas entries, in a baseline part and a project part,
 * with one object per commodity in each part. BaselineQuantification<T> and
 * ProjectQuantification<T> carry the lists. The empty subclasses only fix T to one commodity's
 * entry type from the CFT namespaces, so each commodity gets a named type. Every reference-typed
 * property starts as a new empty object, list or array, so a plan built with new has no nulls
 * here.
 */
using Zaldetor.Model.CFT.Beefs;
using Zaldetor.Model.CFT.Crops;
using Zaldetor.Model.CFT.Dairys;
using Zaldetor.Model.CFT.OtherLivestock;
using Zaldetor.Model.CFT.Potatos;
using Zaldetor.Model.CFT.Rices;
using Zaldetor.Model.Projects.PDRP.GHG;

namespace Zaldetor.Model.Projects.PDRP
{
    public partial class ProjectDesignReviewPlan
    {
        /// <summary>
        /// Both parts start as empty objects, so the commodity lists can be read before anything is
        /// filled in.
        /// </summary>
        public BaselineGhgQuantification BaselineGhgQuantification { get; set; } = new();
        public ProjectGhgQuantification ProjectGhgQuantification { get; set; } = new();
    }
}

namespace Zaldetor.Model.Projects.PDRP.GHG
{
    /// <summary>
    /// The GHG entries of each commodity in the three baseline years.
    /// </summary>
    public class BaselineGhgQuantification
    {
        /// <summary>
        /// Starts empty, and nothing here checks that it holds three years or that they line up
        /// with Year1 to Year3.
        /// </summary>
        public int[] BaselineYears { get; set; } = [];
        public BaselineBeefQuantification Beef { get; set; } = new();
        public BaselineCropQuantification Crop { get; set; } = new();
        public BaselineDairyQuantification Dairy { get; set; } = new();
        public BaselinePotatoQuantification Potato { get; set; } = new();
        public BaselineRiceQuantification Rice { get; set; } = new();
        public BaselineOtherLivestockQuantification OtherLivestock { get; set; } = new();
    }

    /// <summary>
    /// One commodity's baseline entries: per year, or their annual average when UseAverage is set.
    /// </summary>
    public class BaselineQuantification<T>
    {
        /// <summary>
        /// Only a flag: AverageGhg and the three year lists are all stored whichever way it is set,
        /// so readers must pick the list by it.
        /// </summary>
        public bool UseAverage { get; set; }
        public List<T> AverageGhg { get; set; } = new();
        public List<T> Year1 { get; set; } = new();
        public List<T> Year2 { get; set; } = new();
        public List<T> Year3 { get; set; } = new();
    }

    /// <summary>
    /// The body is empty. The class only closes the generic type over one commodity, and the five
    /// classes below do the same for the other commodities.
    /// </summary>
    public class BaselineBeefQuantification : BaselineQuantification<BeefGhg>;

    public class BaselineCropQuantification : BaselineQuantification<CropGhg>;

    public class BaselineDairyQuantification : BaselineQuantification<DairyGhg>;

    public class BaselinePotatoQuantification : BaselineQuantification<PotatoGhg>;

    public class BaselineRiceQuantification : BaselineQuantification<RiceGhg>;

    public class BaselineOtherLivestockQuantification : BaselineQuantification<OtherLivestockGhg>;

    /// <summary>
    /// The GHG entries of each commodity in the project year.
    /// </summary>
    public class ProjectGhgQuantification
    {
        /// <summary>
        /// A single year, unlike the baseline's array of years, and zero until it is set.
        /// </summary>
        public int ProjectYear { get; set; }
        public ProjectBeefQuantification Beef { get; set; } = new();
        public ProjectCropQuantification Crop { get; set; } = new();
        public ProjectDairyQuantification Dairy { get; set; } = new();
        public ProjectPotatoQuantification Potato { get; set; } = new();
        public ProjectRiceQuantification Rice { get; set; } = new();
        public ProjectOtherLivestockQuantification OtherLivestock { get; set; } = new();
    }

    public class ProjectQuantification<T>
    {
        /// <summary>
        /// One list for the project year, with no per-year split and no average flag.
        /// </summary>
        public List<T> Ghg { get; set; } = new();
    }

    public class ProjectBeefQuantification : ProjectQuantification<BeefGhg>;

    public class ProjectCropQuantification : ProjectQuantification<CropGhg>;

    public class ProjectDairyQuantification : ProjectQuantification<DairyGhg>;

    public class ProjectPotatoQuantification : ProjectQuantification<PotatoGhg>;

    public class ProjectRiceQuantification : ProjectQuantification<RiceGhg>;

    public class ProjectOtherLivestockQuantification : ProjectQuantification<OtherLivestockGhg>;
}
