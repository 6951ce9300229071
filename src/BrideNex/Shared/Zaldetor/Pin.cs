/*
 * Gives an interest note its ids, overall status and a DateTime UpdatedAt, unlike the long
 * timestamps its sections use.
 */
namespace Zaldetor.Model.Projects.PIN;

public partial class ProjectInterestNote
{
    public string Id { get; set; } = string.Empty;
    public string ProjectId { get; set; } = string.Empty;
    public string ProjectOwnerId { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    public DateTime UpdatedAt { get; set; }
}
