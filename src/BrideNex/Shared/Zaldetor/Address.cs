/*
 * Plain data for a postal address and for the short copies of a project and a user that other
 * documents embed. Every string starts empty and every nested object starts new, so none of them
 * is null unless a caller sets it to null. PeriodStatus is held apart from Status, so the two can
 * differ.
 */
namespace Zaldetor.Model.Projects;

public class Address
{
    public string Line1 { get; set; } = string.Empty;
    public string Line2 { get; set; } = string.Empty;
    public string City { get; set; } = string.Empty;
    public string State { get; set; } = string.Empty;
    public string Country { get; set; } = string.Empty;
    public string PostalCode { get; set; } = string.Empty;
}

/// <summary>
/// The part of a project that a project period keeps.
/// </summary>
public class ProjectShort
{
    public string Id { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    public string PeriodStatus { get; set; } = string.Empty;
    public UserShort ProjectOwner { get; set; } = new();
    public Address Address { get; set; } = new();
}

public class UserShort
{
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public string Phone { get; set; } = string.Empty;
}
