namespace BrideNex.Commons.Client.CFT.GHG;

public static class GhgYears
{
    /// <summary>
    /// The years a baseline or project year is chosen from: the last fifteen and the next five.
    /// </summary>
    public static IEnumerable<int> Options => Enumerable.Range(DateTime.Today.Year - 15, 21);
}
