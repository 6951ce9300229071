/*
 * One choice of a dropdown: the value it keeps and the text it shows.
 */
namespace BrideNex.Commons.Client.Shared.Dropdown;

public class DropdownOptionViewModel
{
    public string Value { get; set; } = string.Empty;
    public string Text { get; set; } = string.Empty;
}
