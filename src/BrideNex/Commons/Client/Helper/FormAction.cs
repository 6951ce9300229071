namespace BrideNex.Commons.Client.Helper;

/// <summary>
/// Whether a drawer opens its entry to edit it or only to look at it.
/// </summary>
public enum FormAction
{
    Edit,
    View,
}
