/*
 * User identity and contact fields; ProgramManager adds a Role string.
 */
namespace Zaldetor.Model.Users;

public class User
{
    public string Id { get; set; } = string.Empty;
    public string ObjectId { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public string PhoneNumber { get; set; } = string.Empty;
    public string Country { get; set; } = string.Empty;
}

public class ProgramManager : User
{
    /// <summary>
    /// Kept apart from the PmRole stored on each ProjectPMAccess.
    /// </summary>
    public string Role { get; set; } = string.Empty;
}
