namespace BrideNex.Commons.Client.Shared.Misc;

/// <summary>
/// One section of a document in the side timeline: its status and the page that opens it.
/// </summary>
public class TimelineModel
{
    public int Index { get; set; }
    public string Status { get; set; } = string.Empty;
    public string Content { get; set; } = string.Empty;
    public Type PageType { get; set; }
    public string PageTypeName { get; set; } = string.Empty;
    public bool IsShowApproveIcon { get; set; }
    public bool IsPM { get; set; }
    public bool IsShowGHGCount { get; set; }
    public List<int> GHGCounts { get; set; } = new();
    public bool IsActive { get; set; }
}

/// <summary>
/// A titled group of timeline items.
/// </summary>
public class TimelineWithSectionModel
{
    public bool IsShowStatusIcon { get; set; }
    public string Status { get; set; } = string.Empty;
    public string Content { get; set; } = string.Empty;
    public List<TimelineModel> TimelineModels { get; set; } = new();
}
