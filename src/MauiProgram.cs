/*
 * Builds the app: registers the Blazor web view, one HttpClient for all server calls, and the
 * app's services.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Hosting;
using TorlaDor.Services;

namespace TorlaDor;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder.UseMauiApp<App>();
        builder.Services.AddMauiBlazorWebView();

        // Every server call is relative to this base address: the setting ROADS_API_URL, else the
        // app's own server.
        var apiUrl = Environment.GetEnvironmentVariable("ROADS_API_URL") ?? "https://roads-api.example";
        // Trimming then adding one slash leaves exactly one, so a relative path such as
        // api/Service/UploadFile is appended after the base's last segment instead of replacing
        // it.
        builder.Services.AddSingleton(new HttpClient { BaseAddress = new Uri(apiUrl.TrimEnd('/') + "/") });

        // As singletons, every page shares one instance, so LoadingService's busy flag and each
        // database service's cached connection are app-wide.
        builder.Services.AddSingleton<UserSessionService>();
        builder.Services.AddSingleton<InternalDatabaseService>();
        builder.Services.AddSingleton<ExternalDatabaseService>();
        builder.Services.AddSingleton<ExportService>();
        builder.Services.AddSingleton<ApiDataService>();
        builder.Services.AddSingleton<ConstructionTypeService>();
        builder.Services.AddSingleton<LocateRoadService>();
        builder.Services.AddSingleton<UploadService>();
        builder.Services.AddSingleton<LoadingService>();

        return builder.Build();
    }
}
