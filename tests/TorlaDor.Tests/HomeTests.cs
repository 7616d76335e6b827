/*
 * Renders the Home page against the test roads server and checks what it shows and where its
 * buttons lead. The first test expects saved visit files to be listed newest first by write time,
 * with a U_ prefix on the file name marking a visit as uploaded. The second walks the guards on
 * the new-visit button, which needs a login and downloaded data, while Settings needs only a
 * login.
 */
using TorlaDor.Components.Pages;

namespace TorlaDor.Tests;

[Collection("app")]
public class HomeTests(RoadsApiServer server)
{
    [Fact]
    public async Task Home_lists_saved_visits_newest_first_with_their_status_and_opens_one()
    {
        using var app = new TestApp(server.Url);
        await app.LogInAndDownloadAsync();
        var older = await app.SeedVisitAsync("R01_older", TestApp.Observation("f1", "Excavation"));
        var uploaded = Path.Combine(app.ExportFolder, "U_R01_older.db3");
        File.Move(older, uploaded);
        // Backdating the renamed file by an hour makes the write-time order certain, so R02_newer
        // comes first.
        File.SetLastWriteTime(uploaded, DateTime.Now.AddHours(-1));
        await app.SeedVisitAsync("R02_newer");

        var page = app.Render<Home>();

        Assert.Equal(["R02_newer.db3", "U_R01_older.db3"], page.FindAll(".obs-card-title").Select(t => t.TextContent));
        Assert.Equal(["PENDING", "UPLOADED"], page.FindAll(".status-badge").Select(b => b.TextContent));
        // Index 1 clicks the second card's view button, for the older uploaded visit, whose full
        // path must travel escaped in the query string.
        await page.ClickAsync(".view-btn", 1);
        Assert.Equal("http://localhost/view_obs?FilePath=" + Uri.EscapeDataString(uploaded), app.Uri);
    }

    [Fact]
    public async Task A_new_visit_waits_for_login_then_download_while_settings_needs_only_login()
    {
        using var app = new TestApp(server.Url);
        var page = app.Render<Home>();
        Assert.Contains("No observations yet", page.Markup);

        await page.ClickAsync(".fab");
        Assert.Equal("Login Required!\n\nPlease login first to continue.", app.LastDialog);
        await page.ClickAsync("[aria-label=Settings]");
        Assert.Equal(2, app.Dialogs.Count);
        Assert.Equal("http://localhost/", app.Uri);

        await app.Get<Services.UserSessionService>().LoginAsync(TestApp.Email, TestApp.Password);
        await page.ClickAsync(".fab");
        Assert.StartsWith("Download Data From Server!", app.LastDialog);
        Assert.Equal("http://localhost/", app.Uri);
        await page.ClickAsync("[aria-label=Settings]");
        Assert.Equal("http://localhost/settings", app.Uri);

        await app.LogInAndDownloadAsync();
        await page.ClickAsync(".fab");
        Assert.Equal("http://localhost/initial_details", app.Uri);
        Assert.Equal(3, app.Dialogs.Count);
    }
}
