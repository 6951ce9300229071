namespace BrideNex.Commons.Client.Services;

/// <summary>
/// A form asks its layout to reload the document after a save.
/// </summary>
public interface IRefreshRequestService
{
    event Action RefreshRequested;

    void CallRequestRefresh();
}

public class RefreshRequestService : IRefreshRequestService
{
    public event Action RefreshRequested;

    public void CallRequestRefresh() => RefreshRequested?.Invoke();
}
