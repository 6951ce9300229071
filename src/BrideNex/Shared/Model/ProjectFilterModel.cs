/*
 * The search text, country and status that a project list is filtered by.
 */
namespace BrideNex.Shared.Model;

public class ProjectFilterModel
{
    public string Search { get; set; } = string.Empty;
    public string Country { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
}
