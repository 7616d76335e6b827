/*
 * Drives the page that starts a visit: choosing a province and road, saving, cancelling, and
 * filling both from a GPS fix. The fix is TestApp's geolocation argument in lat,lon,alt,acc form,
 * and NearRiverRoad lies near roads R01 and R02 of province P1. Queued answers in app.Answers
 * reply to the dialogs in order.
 */
using System.Globalization;
using TorlaDor.Components.Pages;
using TorlaDor.Services;

namespace TorlaDor.Tests;

[Collection("app")]
public class InitialDetailsTests(RoadsApiServer server)
{
    private const string NearRiverRoad = "27.351,84.351,150,5";

    [Fact]
    public async Task A_visit_needs_province_and_road_and_opens_its_observation_list()
    {
        using var app = new TestApp(server.Url);
        await app.LogInAndDownloadAsync();
        var page = app.Render<InitialDetailsPage>();
        // The province options appear only after loading, so the test waits for P1 before
        // clicking.
        page.WaitForElement("option[value=P1]");

        await page.ClickAsync(".btn-save");
        Assert.Equal("Validation Error\n\nPlease fill all the required fields", app.LastDialog);

        await page.ChangeAsync("select", "P1");
        Assert.Equal(["", "R01", "R02", "R03"], page.FindAll("select")[1].QuerySelectorAll("option").Select(o => o.GetAttribute("value")));
        await page.ChangeAsync("select", "R02", 1);
        await page.ClickAsync(".btn-save");

        // The route is /observation_list/{uuid}/{database name}/{road}, so splitting on '/' leaves
        // index 0 empty, 2 the uuid, 3 the database name and 4 the road code.
        var route = new Uri(app.Uri).AbsolutePath.Split('/');
        Assert.Equal(("observation_list", "R02"), (route[1], route[4]));
        var saved = await app.Get<ExternalDatabaseService>().GetInitialDetailsByDbNameAsync(route[3]);
        Assert.Equal((route[2], "P1", "R02", TestApp.Email), (saved.Uuid, saved.Province, saved.RoadCode, saved.Username));
        Assert.StartsWith("R02_", saved.DbName);
    }

    [Fact]
    public async Task Cancel_leaves_only_when_confirmed()
    {
        using var app = new TestApp(server.Url);
        var page = app.RenderAt<InitialDetailsPage>("/initial_details");

        app.Answers.Enqueue("No");
        await page.ClickAsync(".btn-cancel");
        Assert.Equal("http://localhost/initial_details", app.Uri);
        Assert.Equal(["Yes", "No"], app.LastButtons);

        // With no answer queued this time, the confirmation goes through and the page returns
        // home.
        await page.ClickAsync(".btn-cancel");
        Assert.Equal("http://localhost/", app.Uri);
    }

    [Fact]
    public async Task Locate_me_sets_the_nearby_road_that_is_picked()
    {
        // A device whose culture writes decimals with a comma still sends the server plain numbers.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        using var app = new TestApp(server.Url, geolocation: NearRiverRoad);
        await app.LogInAndDownloadAsync();
        var page = app.Render<InitialDetailsPage>();

        app.Answers.Enqueue("R02 - Market Link");
        await page.ClickAsync(".gps-container");

        Assert.Equal("Nearby Roads", app.LastDialog);
        Assert.Equal(["R01 - River Road", "R02 - Market Link", "Cancel"], app.LastButtons);
        // Picking "R02 - Market Link" fills both selects: province P1, which owns the road, and
        // road R02.
        Assert.Equal(["P1", "R02"], page.FindAll("select").Select(s => s.GetAttribute("value")));
    }

    [Theory]
    [InlineData(null, true, "Location Error\n\nCould not get your location. Please try again.")]
    [InlineData("-33.9,18.4,10,5", true, "No Roads Found\n\nNo roads found near your current location.")]
    [InlineData(NearRiverRoad, false, "No Roads Found\n\nNo roads found near your current location.")]
    public async Task Locate_me_reports_no_fix_no_road_near_or_no_server(string? geolocation, bool serverUp, string alert)
    {
        // The cases are: no fix at all; a fix at -33.9, 18.4, far from every road; and a good fix
        // with the server unreachable, which the page reports the same way as no road found.
        using var app = new TestApp(serverUp ? server.Url : TestApp.Unreachable, geolocation);
        var page = app.Render<InitialDetailsPage>();

        await page.ClickAsync(".gps-container");

        Assert.Equal(alert, app.LastDialog);
        // Treating a missing value attribute as empty means both selects must stay unset on every
        // failure.
        Assert.Equal(["", ""], page.FindAll("select").Select(s => s.GetAttribute("value") ?? ""));
    }
}
