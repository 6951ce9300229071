namespace BrideNex.Commons.Client.BrowserTime;

public static class TimeExtensions
{
    /// <summary>
    /// The UTC time of a Unix time in seconds.
    /// </summary>
    public static DateTime ToLocalDateTime(this long seconds) => DateTimeOffset.FromUnixTimeSeconds(seconds).UtcDateTime;
}
