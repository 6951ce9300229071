using System.ComponentModel;

namespace BrideNex.Commons.Client.Forms.Projects.PIN.Constants;

/// <summary>
/// Which party a party form shows; its description is the form's title.
/// </summary>
public enum ProjectPartyLabel
{
    [Description("Project Owner")] ProjectOwner,
    [Description("Property Owner")] PropertyOwner,
    [Description("Project Manager")] ProjectManager,
    [Description("Project Party")] ProjectParties,
}
