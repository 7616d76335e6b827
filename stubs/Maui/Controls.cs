// Stand-in for .NET MAUI's Controls (Application, Page, ContentPage, View): only the members the app
// calls. A page's dialogs go to the browser that shows the app, or to a test's in-process answer
// (WebViewSession.Answer); see README.
using Microsoft.AspNetCore.Components.WebView.Maui;

namespace Microsoft.Maui.Controls;

public class Application
{
    public Application() => Current = this;

    public static Application? Current { get; private set; }

    public Page? MainPage { get; set; }
}

public class View
{
}

public class Page
{
    public Task DisplayAlert(string title, string message, string cancel)
        => Session.AskAsync($"{title}\n\n{message}", [cancel], sheet: false);

    public async Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        => await Session.AskAsync($"{title}\n\n{message}", [accept, cancel], sheet: false) == accept;

    /// <summary>Returns the button chosen, or <paramref name="cancel"/> when the sheet is dismissed.</summary>
    public async Task<string> DisplayActionSheet(string title, string cancel, string? destruction, params string[] buttons)
    {
        string[] choices = destruction == null ? [.. buttons, cancel] : [.. buttons, destruction, cancel];
        return await Session.AskAsync(title, choices, sheet: true) ?? cancel;
    }

    private static WebViewSession Session => WebViewSession.Current
        ?? throw new InvalidOperationException("No BlazorWebView session shows this page.");
}

public class ContentPage : Page
{
    public View? Content { get; set; }
}
