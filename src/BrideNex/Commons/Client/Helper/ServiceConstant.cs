using System.ComponentModel;
using System.Reflection;
using MudBlazor;

namespace BrideNex.Commons.Client.Helper;

public static class ServiceConstant
{
    /// <summary>
    /// The text of an enum value's Description attribute, else its name.
    /// </summary>
    public static string GetDescription(Enum value)
    {
        var field = value.GetType().GetField(value.ToString());
        return field?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();
    }

    /// <summary>
    /// The colour of the dot shown beside a status.
    /// </summary>
    public static Color SetColor(string status) => status switch
    {
        "approved" or "completed" => Color.Success,
        "inProgress" or "pending" => Color.Warning,
        "onHold" => Color.Info,
        "rejected" or "cancelled" => Color.Error,
        _ => Color.Default,
    };
}

/// <summary>
/// Section and document statuses as the documents store them.
/// </summary>
public enum StatusType
{
    inProgress,
    pending,
    approved,
    rejected,
    info,
}
