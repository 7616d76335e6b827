using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Storage;
using SkiaSharp;
using TorlaDor.Data;
using TorlaDor.Services;

// The app's settings are process-wide environment variables, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TorlaDor.Tests;

/// <summary>The server stand-in on a free loopback port, shared by the tests.</summary>
public sealed class RoadsApiServer : IAsyncLifetime
{
    private WebApplication _app;

    public string Url { get; private set; }

    public string UploadDir { get; } = Directory.CreateTempSubdirectory("roads-uploads-").FullName;

    public async Task InitializeAsync()
    {
        _app = RoadsApi.Create(["--urls", "http://127.0.0.1:0", "--UploadDir", UploadDir]);
        await _app.StartAsync();
        Url = _app.Urls.First();
    }

    public async Task DisposeAsync() => await _app.DisposeAsync();
}

[CollectionDefinition("app")]
public class AppCollection : ICollectionFixture<RoadsApiServer>
{
}

/// <summary>
/// The app as MauiProgram joins it, in a fresh data folder, with its pages rendered by bUnit. Dialogs
/// are answered in-process: each is recorded, and answered with the next queued button or the first.
/// </summary>
public sealed class TestApp : BunitContext
{
    public const string Email = "engineer@example.com";
    public const string Password = "site-visit";

    // Nothing listens on the discard port, so a call there cannot reach a server.
    public const string Unreachable = "http://127.0.0.1:9";

    public TestApp(string apiUrl, string geolocation = null, string cameraPhoto = null)
    {
        DataDir = Directory.CreateTempSubdirectory("torladoR-").FullName;
        Environment.SetEnvironmentVariable("APP_DATA_DIR", DataDir);
        Environment.SetEnvironmentVariable("ROADS_API_URL", apiUrl);
        Environment.SetEnvironmentVariable("GEOLOCATION", geolocation);
        Environment.SetEnvironmentVariable("CAMERA_PHOTO", cameraPhoto);
        Maui = MauiProgram.CreateMauiApp();
        Get<Microsoft.Maui.Controls.Application>(); // the platform creates the app at start
        Services.AddFallbackServiceProvider(Maui.Services);
        JSInterop.Mode = JSRuntimeMode.Loose;
        WebViewSession.Current = new WebViewSession
        {
            Dispatcher = Renderer.Dispatcher,
            Answer = (text, buttons) =>
            {
                Dialogs.Add(text);
                LastButtons = buttons;
                return Answers.Count > 0 ? Answers.Dequeue() : buttons[0];
            },
        };
    }

    public string DataDir { get; }

    public MauiApp Maui { get; }

    public List<string> Dialogs { get; } = new();

    public Queue<string> Answers { get; } = new();

    public string LastDialog => Dialogs.LastOrDefault();

    public string[] LastButtons { get; private set; }

    public string Uri => Services.GetRequiredService<NavigationManager>().Uri;

    public string ExportFolder => Path.Combine(DataDir, "exports");

    public T Get<T>() => Maui.Services.GetRequiredService<T>();

    /// <summary>Renders a page reached at <paramref name="uri"/>, as the router does.</summary>
    public IRenderedComponent<TPage> RenderAt<TPage>(string uri) where TPage : IComponent
    {
        Services.GetRequiredService<NavigationManager>().NavigateTo(uri);
        return Render<TPage>();
    }

    /// <summary>Logs in and downloads the reference data through the app's own services, as Settings does.</summary>
    public async Task LogInAndDownloadAsync()
    {
        Assert.Equal("1", (await Get<UserSessionService>().LoginAsync(Email, Password))?.Success);
        Assert.True(await Get<ApiDataService>().FetchAndSaveApiDataAsync());
        Assert.True(await Get<ConstructionTypeService>().FetchAndSaveConstructionTypeAsync());
        Preferences.Set("download_from_server", 1);
    }

    /// <summary>A visit in the working database, exported as the app does after a save.</summary>
    public async Task<string> SeedVisitAsync(string dbName, params ConstructionObservation[] observations)
    {
        var databaseEx = Get<ExternalDatabaseService>();
        await databaseEx.clearExternalDatabase();
        await databaseEx.SaveInitialDetailsAsync(new InitialDetails
        {
            Uuid = "uuid-" + dbName, DbName = dbName, Username = Email, Province = "P1", RoadCode = "R01", VisitDate = "2026-12-13 09:00",
        });
        foreach (var observation in observations)
            await databaseEx.SaveConstructionObservationAsync(observation);
        await Get<ExportService>().ExportDatabaseByDbNameAsync(dbName);
        return Path.Combine(ExportFolder, dbName + ".db3");
    }

    public static ConstructionObservation Observation(string formId, string item, double latitude = 27.351, double longitude = 84.351) => new()
    {
        FormId = formId, RoadCode = "R01", ObservationCategory = "Earthwork", ObservationItem = item, QualityRating = "Good",
        Latitude = latitude, Longitude = longitude, Altitude = 150, ObsDate = "2026-12-13 09:10:00",
    };

    /// <summary>The positions in the exports, once the export that a page started in the background holds <paramref name="count"/>.</summary>
    public async Task<List<(double latitude, double longitude)>> ExportedPositionsAsync(int count)
    {
        for (var tries = 0; ; tries++)
        {
            var positions = await Get<ExportService>().GetAllObservationCoordinatesAsync();
            if (positions.Count == count || tries == 100)
                return positions;
            await Task.Delay(50);
        }
    }

    /// <summary>A PNG for the camera setting to "capture".</summary>
    public static string WritePhoto(int width, int height)
    {
        using var bitmap = new SKBitmap(width, height);
        bitmap.Erase(SKColors.Orange);
        var path = Path.Combine(Directory.CreateTempSubdirectory("camera-").FullName, "camera.png");
        using var data = SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Png, 100);
        System.IO.File.WriteAllBytes(path, data.ToArray());
        return path;
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        SQLite.SQLiteAsyncConnection.ResetPool();
        for (var tries = 0; ; tries++)
        {
            try
            {
                Directory.Delete(DataDir, recursive: true);
                return;
            }
            catch (IOException) when (tries < 50)
            {
                Thread.Sleep(100); // an export that a page started in the background is still being written
            }
        }
    }
}

/// <summary>
/// Finds an element and fires its event in one step on the renderer, so that a render that a page's
/// background load causes in between cannot leave the event handler stale.
/// </summary>
public static class PageActions
{
    public static Task ClickAsync<T>(this IRenderedComponent<T> page, string selector, int index = 0) where T : IComponent
        => page.InvokeAsync(() => page.FindAll(selector)[index].ClickAsync(new()));

    public static Task ChangeAsync<T>(this IRenderedComponent<T> page, string selector, string value, int index = 0) where T : IComponent
        => page.InvokeAsync(() => page.FindAll(selector)[index].ChangeAsync(new() { Value = value }));
}
