/*
 * Compares two versions of a list of GHG entries by id and records each entry whose serialized
 * JSON changed. The generic method does the work for any GhgEntry, and the per-commodity classes
 * below only fix the entry type under the names callers use.
 */
using Newtonsoft.Json;
using Zaldetor.Model.CFT.Beefs;
using Zaldetor.Model.CFT.Crops;
using Zaldetor.Model.CFT.Dairys;
using Zaldetor.Model.CFT.Misc;
using Zaldetor.Model.CFT.OtherLivestock;
using Zaldetor.Model.CFT.Potatos;
using Zaldetor.Model.CFT.Rices;
using Zaldetor.Model.Projects.PDRP;

namespace BrideNex.Commons.Client.Forms.Projects.ChangeHistory;

/// <summary>
/// The GHG entries a save added, changed or removed, each as "{path}.{entry id}" with its JSON before and after.
/// </summary>
public static class GHGChangeHistory
{
    /// <summary>
    /// Walks the union of ids, current ones first, and serializes the first entry with each id from
    /// both lists. Example: previous [A, B] and current [B', C] give the ids B, C, A. B is recorded
    /// if B' serializes differently, C is recorded as added (old ""), and A as removed (new ""). A
    /// second entry with an id already seen in the same list is ignored.
    /// </summary>
    public static List<PDRPChangedProperty> GetChangedProperties<T>(string path, List<T> current, List<T> previous) where T : GhgEntry
    {
        var properties = new List<PDRPChangedProperty>();
        foreach (var id in current.Select(x => x.Id).Union(previous.Select(x => x.Id)))
        {
            var oldValue = Json(previous.FirstOrDefault(x => x.Id == id));
            var newValue = Json(current.FirstOrDefault(x => x.Id == id));
            // Whole JSON strings are compared, so a change in any serialized field, including
            // Status, produces a record, and identical entries produce none.
            if (oldValue != newValue)
            {
                // For example, path "p" and id "42" give the property name "p.42".
                properties.Add(new PDRPChangedProperty { PropertyName = $"{path}.{id}", OldValue = oldValue, NewValue = newValue });
            }
        }

        return properties;
    }

    /// <summary>
    /// A missing entry becomes "" rather than null, so added and removed entries still differ from
    /// their JSON and get recorded.
    /// </summary>
    private static string Json(object entry) => entry == null ? string.Empty : JsonConvert.SerializeObject(entry);
}

/// <summary>
/// This and the following wrappers only choose the entry type. They return exactly what
/// GetChangedProperties returns.
/// </summary>
public static class BeefGHGChangeHistory
{
    public static List<PDRPChangedProperty> GetChangedPropertyBeefGhg(string path, List<BeefGhg> current, List<BeefGhg> previous) =>
        GHGChangeHistory.GetChangedProperties(path, current, previous);
}

public static class CropGHGChangeHistory
{
    public static List<PDRPChangedProperty> GetChangedPropertyCropGhg(string path, List<CropGhg> current, List<CropGhg> previous) =>
        GHGChangeHistory.GetChangedProperties(path, current, previous);
}

public static class DairyGHGChangeHistory
{
    public static List<PDRPChangedProperty> GetChangedPropertyDairyGhg(string path, List<DairyGhg> current, List<DairyGhg> previous) =>
        GHGChangeHistory.GetChangedProperties(path, current, previous);
}

public static class LivestockGHGChangeHistory
{
    public static List<PDRPChangedProperty> GetChangedPropertyLivestockGhg(string path, List<OtherLivestockGhg> current, List<OtherLivestockGhg> previous) =>
        GHGChangeHistory.GetChangedProperties(path, current, previous);
}

public static class PotatoGHGChangeHistory
{
    public static List<PDRPChangedProperty> GetChangedPropertyPotatoGhg(string path, List<PotatoGhg> current, List<PotatoGhg> previous) =>
        GHGChangeHistory.GetChangedProperties(path, current, previous);
}

public static class RiceGHGChangeHistory
{
    public static List<PDRPChangedProperty> GetChangedPropertyRiceGhg(string path, List<RiceGhg> current, List<RiceGhg> previous) =>
        GHGChangeHistory.GetChangedProperties(path, current, previous);
}
