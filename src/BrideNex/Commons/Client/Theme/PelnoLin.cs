/*
 * A MudBlazor theme that sets three light-palette colours; every other colour keeps MudBlazor's
 * default.
 */
using MudBlazor;

namespace BrideNex.Commons.Client.Theme;

public static class PelnoLin
{
    public static MudTheme Theme { get; } = new()
    {
        PaletteLight = new PaletteLight
        {
            Primary = "#2E7D32",
            Secondary = "#1B3A2F",
            AppbarBackground = "#1B3A2F",
        },
    };
}
