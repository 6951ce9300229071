/*
 * Display helpers. A camelCase status of a project, PIN or plan is split into capitalised words, a
 * date is formatted month first, and a DateTime is turned into Unix seconds for stored timestamps.
 */
using System.Text.RegularExpressions;
using Zaldetor.Model.Projects;
using Zaldetor.Model.Projects.PDRP;
using Zaldetor.Model.Projects.PIN;

namespace Zaldetor.CosmosDB.Extensions;

public static class ModelExtensions
{
    public static string FriendlyStatus(this Project project) => FriendlyStatus(project.Status);

    public static string FriendlyStatus(this ProjectInterestNote pin) => FriendlyStatus(pin.Status);

    public static string FriendlyStatus(this ProjectDesignReviewPlan pdrp) => FriendlyStatus(pdrp.Status);

    /// <summary>
    /// "inProgress" reads "In Progress".
    /// </summary>
    private static string FriendlyStatus(string status)
    {
        if (string.IsNullOrEmpty(status))
        {
            return string.Empty;
        }

        // The zero-width match places a space between a lower-case and an upper-case letter, so
        // "onHold" becomes "on Hold", and the next line raises the first letter.
        var words = Regex.Replace(status, "(?<=[a-z])(?=[A-Z])", " ");
        return char.ToUpper(words[0]) + words[1..];
    }

    /// <summary>
    /// With no culture given, the "/" in the format becomes the current culture's date separator.
    /// </summary>
    public static string ToDateString(this DateTime date) => date.ToString("MM/dd/yyyy");
}

public static class DateExtensions
{
    /// <summary>
    /// ToUniversalTime treats a DateTime of Unspecified kind as local time before converting it.
    /// </summary>
    public static long ToUnixTimestamp(this DateTime date) => new DateTimeOffset(date.ToUniversalTime()).ToUnixTimeSeconds();
}
