/*
 * Tests for the Settings page's one button, which downloads reference data into the internal
 * database and marks the session as downloaded. One test checks a logged-in download against the
 * shared server fixture. The other checks the refusals: no login, then a login with no reachable
 * server. Each test builds its own TestApp with a fresh data folder.
 */
using Microsoft.Maui.Storage;
using TorlaDor.Components.Pages;
using TorlaDor.Services;

namespace TorlaDor.Tests;

[Collection("app")]
public class SettingsTests(RoadsApiServer server)
{
    [Fact]
    public async Task Download_stores_roads_and_categories_and_opens_the_gate()
    {
        using var app = new TestApp(server.Url);
        await app.Get<UserSessionService>().LoginAsync(TestApp.Email, TestApp.Password);
        var page = app.Render<Settings>();

        await page.ClickAsync("button");

        // A recorded dialog holds its title and message, separated by a blank line.
        Assert.Equal("Success\n\nData fetched successfully", app.LastDialog);
        Assert.True(app.Get<UserSessionService>().IsDownloadFromServer());
        var databaseIn = app.Get<InternalDatabaseService>();
        // Assert.Equal on sequences is order-sensitive, so these lists also fix the order the
        // database returns.
        Assert.Equal(["P1", "P2"], (await databaseIn.GetDistinctProvinceAsync()).Select(p => p.ProvinceCode));
        Assert.Equal(["R11", "R12"], (await databaseIn.GetRoadsByProvinceAsync("P2")).Select(r => r.RoadCode));
        Assert.Equal(["Earthwork", "Pavement", "Drainage"], await databaseIn.GetDistinctObservationCategoriesAsync());
        Assert.Equal(["Side Drain", "Culvert"], await databaseIn.GetObservationItemsByCategoryAsync("Drainage"));
    }

    [Fact]
    public async Task Download_needs_a_login_and_a_reachable_server()
    {
        using var app = new TestApp(TestApp.Unreachable);
        var page = app.Render<Settings>();

        await page.ClickAsync("button");
        Assert.Equal("Login Required\n\nPlease login first to sync data from server", app.LastDialog);

        // The session of a user who logged in earlier, now without a server.
        Preferences.Set("user_email", TestApp.Email);
        // A stored user_email is enough to pass the login check, so this click gets as far as the
        // fetch, which fails at the discard port.
        await page.ClickAsync("button");
        Assert.Equal("Error\n\nFailed to fetch data from server", app.LastDialog);
        // The failed fetch leaves the download flag unset and stores no provinces.
        Assert.False(app.Get<UserSessionService>().IsDownloadFromServer());
        Assert.Empty(await app.Get<InternalDatabaseService>().GetDistinctProvinceAsync());
    }
}
