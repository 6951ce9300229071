namespace BrideNex.Shared;

/// <summary>
/// Byte limits for reading and downloading files.
/// </summary>
public static class FileMaxSizes
{
    public const int MB40 = 40 * 1024 * 1024;
    public const int MB80 = 80 * 1024 * 1024;
    public const int MB100 = 100 * 1024 * 1024;
}
