/*
 * Renders the map over two seeded visits and checks that it plots each exported position except
 * the observation placed at 0,0, so three observations give two points. Point size follows zoom: 8
 * px at the start, 4 px after four zoom-outs reach level 15, and 8 px again one level back in.
 */
using TorlaDor.Components.Pages;

namespace TorlaDor.Tests;

[Collection("app")]
public class LeafletMapTests
{
    [Fact]
    public async Task The_map_shows_each_exported_position_with_points_sized_by_zoom()
    {
        using var app = new TestApp(TestApp.Unreachable);
        await app.SeedVisitAsync("R01_a", TestApp.Observation("f1", "Excavation"), TestApp.Observation("f2", "Unplaced", 0, 0));
        await app.SeedVisitAsync("R02_b", TestApp.Observation("f3", "Culvert", 27.36, 84.37));

        var page = app.Render<LeafletMap>();
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll(".rtm-point").Count));
        Assert.All(page.FindAll(".rtm-point"), p => Assert.Contains("width:8px", p.GetAttribute("style")));

        for (var i = 0; i < 4; i++)
            await page.ClickAsync(".rtm-zoom-out");
        Assert.Equal("15", page.Find(".rtm-zoom-level").TextContent);
        Assert.All(page.FindAll(".rtm-point"), p => Assert.Contains("width:4px", p.GetAttribute("style")));

        await page.ClickAsync(".rtm-zoom-in");
        Assert.All(page.FindAll(".rtm-point"), p => Assert.Contains("width:8px", p.GetAttribute("style")));
    }
}
