/*
 * The stored shape of a credit claim: its ids, a copy of the project it belongs to, and its
 * FcruClaim report. The using directive brings in the shared Address and UserShort types.
 */
using Zaldetor.Model.Projects;

namespace Zaldetor.Model.CreditClaims;

public class CreditClaim
{
    public string Id { get; set; } = string.Empty;
    public string ReadableId { get; set; } = string.Empty;
    public string ProjectPeriodId { get; set; } = string.Empty;
    public string PdrpId { get; set; } = string.Empty;
    /// <summary>
    /// Project and FcruClaim start as new objects, as do the copy's Address and ProjectOwner, so
    /// reading them needs no null check unless a caller sets one to null.
    /// </summary>
    public CreditClaimProject Project { get; set; } = new();
    public FcruClaim FcruClaim { get; set; } = new();
}

/// <summary>
/// The project as the claim keeps it.
/// </summary>
public class CreditClaimProject
{
    public string Id { get; set; } = string.Empty;
    public string PartitionId { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
    public bool IsActive { get; set; }
    public Address Address { get; set; } = new();
    public UserShort ProjectOwner { get; set; } = new();
}

public class FcruClaim
{
    public string Report { get; set; } = string.Empty;
}
