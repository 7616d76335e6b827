/*
 * Linux entry point: runs the MAUI application built by MauiProgram.CreateMauiApp.
 */
using Microsoft.Maui;
using Microsoft.Maui.Hosting;

namespace TorlaDor;

internal class Program : MauiApplication
{
    protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();

    static void Main(string[] args)
    {
        var app = new Program();
        app.Run(args);
    }
}
