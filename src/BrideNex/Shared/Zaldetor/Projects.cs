/*
 * Defines the project record, its owner and title parts, and a Status enum whose Description
 * attributes hold display text with spaces. Project.Status is a plain string, not this enum, so
 * nothing here ties the two together.
 */
using System.ComponentModel;

namespace Zaldetor.Model.Projects;

/// <summary>
/// Gets TitleComponents and Address from its base class.
/// </summary>
public class Project : ProjectShortWithStats
{
    public string Id { get; set; } = string.Empty;
    public string PartitionId { get; set; } = string.Empty;
    public string ReadableId { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    public string Country { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
    public bool IsActive { get; set; }
    public ProjectOwner ProjectOwner { get; set; } = new();
}

public class ProjectShortWithStats
{
    public TitleComponents TitleComponents { get; set; } = new();
    public Address Address { get; set; } = new();
}

public class ProjectOwner
{
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public string Phone { get; set; } = string.Empty;
}

public class TitleComponents
{
    public string Entity { get; set; } = string.Empty;
    public string Location { get; set; } = string.Empty;
}

/// <summary>
/// Each value carries display text through DescriptionAttribute; for example, InProgress shows as
/// "In Progress".
/// </summary>
public enum Status
{
    [Description("New")] New,
    [Description("In Progress")] InProgress,
    [Description("On Hold")] OnHold,
    [Description("Completed")] Completed,
    [Description("Cancelled")] Cancelled,
}
