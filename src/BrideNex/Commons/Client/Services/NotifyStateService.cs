namespace BrideNex.Commons.Client.Services;

public class CustomEventArgs : EventArgs
{
    public bool FirstLogin { get; set; }
}

/// <summary>
/// Tells the layout that a sign-in has completed, so it loads the signed-in user again.
/// </summary>
public class NotifyStateService
{
    public event Func<object, CustomEventArgs, Task> EventLogIn;

    public async Task OnProcessCompleted(CustomEventArgs e)
    {
        if (EventLogIn == null)
        {
            return;
        }

        foreach (Func<object, CustomEventArgs, Task> handler in EventLogIn.GetInvocationList())
        {
            await handler(this, e);
        }
    }
}
