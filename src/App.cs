/*
 * Makes the only page a Blazor web view that loads wwwroot/index.html and mounts the Routes
 * component into the element with id app.
 */
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Maui.Controls;

namespace TorlaDor;

public class App : Application
{
    public App()
    {
        MainPage = new ContentPage
        {
            Content = new BlazorWebView
            {
                HostPage = "wwwroot/index.html",
                RootComponents = { new RootComponent { Selector = "#app", ComponentType = typeof(Components.Routes) } },
            },
        };
    }
}
