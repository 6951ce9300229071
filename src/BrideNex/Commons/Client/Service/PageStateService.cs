namespace BrideNex.Commons.Client.Service;

/// <summary>
/// Holds the title of the page shown.
/// </summary>
public class PageStateService
{
    public string PageTitle { get; private set; } = string.Empty;

    public event Action OnChange;

    public void PageTitleChanged(string title)
    {
        PageTitle = title;
        OnChange?.Invoke();
    }
}
