namespace BrideNex.Commons.Client.Theme;

/// <summary>
/// Colours of the shapes drawn on maps.
/// </summary>
public static class ZaldetorTheme
{
    public const string Black = "#000000";
    public const string Orange = "#F57C00";
    public const string SemiOrange = "#FFCC80";
}
