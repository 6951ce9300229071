using Microsoft.AspNetCore.Components.Forms;

namespace BrideNex.Commons.Client.Validation;

public static class FileValidator
{
    /// <summary>
    /// Throws unless there are at most maxCount files, each of one of the content types and at most maxMb megabytes.
    /// </summary>
    public static void Validate(IReadOnlyList<IBrowserFile> files, int maxCount, string[] contentTypes, double maxMb)
    {
        if (files.Count > maxCount || files.Any(f => !contentTypes.Contains(f.ContentType) || f.Size > maxMb * 1024 * 1024))
        {
            throw new ArgumentException("Invalid files.");
        }
    }
}
