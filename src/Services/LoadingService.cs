namespace TorlaDor.Services;

/// <summary>The busy state that a page shows as an overlay while a long call runs.</summary>
public class LoadingService
{
    public bool IsBusy { get; private set; }

    public string BusyMessage { get; private set; } = string.Empty;

    public void Show(string message)
    {
        BusyMessage = message;
        IsBusy = true;
    }

    public void Hide()
    {
        IsBusy = false;
    }
}
