/*
 * Defines the sections of a project interest note and the types they use; the design and review
 * plan reuses them for its first twelve sections. Most sections derive from PinSection for a
 * Status string and an UpdatedAt long. ProjectTimeline, ProjectPartyInformation and
 * ProjectLocation declare their own status and time fields instead. ReadyForBaselineDetermination
 * is the same check as the plan's: it is true only when each listed status, including the
 * ProjectArea ones, is exactly "approved". ProjectBaselineDetermination and MrvContract are left
 * out of it.
 */
namespace Zaldetor.Model.Projects.PIN;

public partial class ProjectInterestNote
{
    /// <summary>
    /// Each section starts as an empty object with an empty Status, which the readiness check
    /// counts as not approved.
    /// </summary>
    public ProjectDescription ProjectDescription { get; set; } = new();
    public ProjectTimeline ProjectTimeline { get; set; } = new();
    /// <summary>
    /// ProjectOwner and ProjectManager share ProjectPartyInformation but keep separate Status
    /// values, and the readiness check reads both.
    /// </summary>
    public ProjectPartyInformation ProjectOwner { get; set; } = new();
    public PropertyOwnerList PropertyOwner { get; set; } = new();
    public ProjectPartyInformation ProjectManager { get; set; } = new();
    public ProjectPartiesList ProjectParties { get; set; } = new();
    public ProjectLocation ProjectLocation { get; set; } = new();
    public ProjectPriorConditions ProjectPriorConditions { get; set; } = new();
    public ProjectSdg ProjectSdg { get; set; } = new();
    public ProjectRegulation ProjectRegulation { get; set; } = new();
    /// <summary>
    /// Not part of ReadyForBaselineDetermination, so its status does not hold back that check.
    /// </summary>
    public ProjectBaselineDetermination ProjectBaselineDetermination { get; set; } = new();
    public MrvContract MrvContract { get; set; } = new();

    /// <summary>
    /// Every section before the baseline scenario determination is approved.
    /// </summary>
    public bool ReadyForBaselineDetermination() =>
        new[]
        {
            ProjectDescription.Status, ProjectTimeline.ImplementationStatus, ProjectTimeline.MonitoringStatus, ProjectOwner.Status,
            PropertyOwner.Status, ProjectManager.Status, ProjectParties.Status, ProjectLocation.Status, ProjectArea.OwnershipStatus, ProjectArea.BoundariesStatus,
            ProjectPriorConditions.Status, ProjectSdg.Status, ProjectRegulation.Status,
        }.All(status => status == "approved");
}

/// <summary>
/// What every section of a PIN or PDRP has: its review status and the Unix time of its last change.
/// </summary>
public class PinSection
{
    /// <summary>
    /// The readiness checks compare this with "approved" by exact, case-sensitive string equality.
    /// </summary>
    public string Status { get; set; } = string.Empty;
    public long UpdatedAt { get; set; }
}

public class ProjectDescription : PinSection
{
    public string Description { get; set; } = string.Empty;
}

/// <summary>
/// Not a PinSection: it has two review statuses, one per part of the timeline, and both are
/// checked, but it has a single UpdatedAt for both.
/// </summary>
public class ProjectTimeline
{
    public string ImplementationStatus { get; set; } = string.Empty;
    public string MonitoringStatus { get; set; } = string.Empty;
    public long UpdatedAt { get; set; }
    public long BaselineMeasurementDate { get; set; }
    public long FirstPeriodMeasurementDate { get; set; }
    public int MonitoringFrequency { get; set; }
    public long FirstMonitoringDate { get; set; }
}

public class ProjectProponent
{
    public string Name { get; set; } = string.Empty;
    public string GovernmentId { get; set; } = string.Empty;
}

/// <summary>
/// A person or organisation taking part in the project; GovernmentId is the path of its id document.
/// </summary>
public class ProjectParty
{
    public string Name { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public string Phone { get; set; } = string.Empty;
    public string GovernmentId { get; set; } = string.Empty;
    /// <summary>
    /// The only property here without a default, so a new party has null here while its strings are
    /// empty.
    /// </summary>
    public ProjectProponent ProjectProponent { get; set; }
}

/// <summary>
/// Inherits from ProjectParty rather than PinSection, so it declares Status and UpdatedAt itself.
/// </summary>
public class ProjectPartyInformation : ProjectParty
{
    public string Status { get; set; } = string.Empty;
    public long UpdatedAt { get; set; }
}

/// <summary>
/// The section status covers the whole list; the parties in it have no status of their own.
/// </summary>
public class PropertyOwnerList : PinSection
{
    public List<ProjectParty> Parties { get; set; } = new();
}

public class ProjectPartiesList : PinSection
{
    public List<ProjectParty> Parties { get; set; } = new();
}

/// <summary>
/// Takes its address fields from Address, so it declares Status and UpdatedAt itself rather than
/// getting them from PinSection.
/// </summary>
public class ProjectLocation : Address
{
    public string Status { get; set; } = string.Empty;
    public long UpdatedAt { get; set; }
}

public class ProjectPriorConditions : PinSection
{
    public string Description { get; set; } = string.Empty;
    public string ProofDocuments { get; set; } = string.Empty;
}

public class ProjectSdg : PinSection
{
    /// <summary>
    /// Goals are kept as items with an IsSelected flag, so unselected goals can stay in the list.
    /// </summary>
    public List<SdgItem> Sdg { get; set; } = new();
}

/// <summary>
/// One of the 17 Sustainable Development Goals, and whether the project expects to serve it.
/// </summary>
public class SdgItem
{
    /// <summary>
    /// A plain int; no range or uniqueness is enforced here.
    /// </summary>
    public int Goal { get; set; }
    public string Name { get; set; } = string.Empty;
    public bool IsSelected { get; set; }
}

public class ProjectRegulation : PinSection
{
    public string Description { get; set; } = string.Empty;
    public string Summary { get; set; } = string.Empty;
}

public class ProjectBaselineDetermination : PinSection
{
    public string Description { get; set; } = string.Empty;
}

/// <summary>
/// The Project Participation Agreement: the signed PIN, the contract, the signed contract (file paths) and the address
/// for notices.
/// </summary>
public class MrvContract : PinSection
{
    /// <summary>
    /// Each part of the agreement keeps its own status next to the inherited section Status;
    /// neither readiness check reads these part statuses.
    /// </summary>
    public string PinStatus { get; set; } = string.Empty;
    public string Pin { get; set; } = string.Empty;
    public long PinUploadedAt { get; set; }
    public string ContractStatus { get; set; } = string.Empty;
    public string Contract { get; set; } = string.Empty;
    public long ContractUploadedAt { get; set; }
    public string SignedContractStatus { get; set; } = string.Empty;
    public string SignedContract { get; set; } = string.Empty;
    public string NoticesStatus { get; set; } = string.Empty;
    public string NoticesEmail { get; set; } = string.Empty;
    /// <summary>
    /// Starts as a new Address rather than null.
    /// </summary>
    public Address NoticesAddress { get; set; } = new();
}
