using Zaldetor.Model.CFT.Misc;

namespace Zaldetor.Model.CFT.Misc
{
    /// <summary>
    /// A farm field that a GHG entry covers; two with the same name are the same field.
    /// </summary>
    public record GhgField
    {
        public string FieldName { get; set; } = string.Empty;
    }

    /// <summary>
    /// What every commodity's GHG entry holds beside its own calculation results.
    /// </summary>
    public class GhgEntry
    {
        public string Id { get; set; } = string.Empty;
        public string Status { get; set; } = string.Empty;
        public List<GhgField> Fields { get; set; } = new();
    }

    /// <summary>
    /// The stored results of an entry's GHG calculation, in the calculation tool's own member names.
    /// </summary>
    public class GhgResult
    {
        public List<TotalEmission> total_emissions { get; set; } = new();
    }

    /// <summary>
    /// One source of emissions, in kg of CO2 equivalent.
    /// </summary>
    public class TotalEmission
    {
        public string name { get; set; } = string.Empty;
        public double total_CO2e { get; set; }
    }

    public class CropData
    {
        public GhgCrop crop { get; set; } = new();
    }

    public class GhgCrop
    {
        public string type { get; set; } = string.Empty;
    }
}

namespace Zaldetor.Model.CFT.Beefs
{
    public class BeefGhg : GhgEntry
    {
        public GhgResult BeefResult { get; set; } = new();
    }
}

namespace Zaldetor.Model.CFT.Crops
{
    public class CropGhg : GhgEntry
    {
        public GhgResult CropResult { get; set; } = new();
    }
}

namespace Zaldetor.Model.CFT.Dairys
{
    public class DairyGhg : GhgEntry
    {
        public GhgResult DairyResult { get; set; } = new();
    }
}

namespace Zaldetor.Model.CFT.Potatos
{
    public class PotatoGhg : GhgEntry
    {
        public CropData PotatoData { get; set; } = new();
        public GhgResult PotatoResult { get; set; } = new();
    }
}

namespace Zaldetor.Model.CFT.Rices
{
    public class RiceGhg : GhgEntry
    {
        public CropData RiceData { get; set; } = new();
        public GhgResult RiceResult { get; set; } = new();
    }
}

namespace Zaldetor.Model.CFT.OtherLivestock
{
    public class OtherLivestockGhg : GhgEntry
    {
        public GhgResult OtherLivestockResult { get; set; } = new();
    }
}
