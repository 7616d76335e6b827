/*
 * Checks that importing an exported visit file restores the rows the file held. A visit with two
 * observations is seeded, then the live table is changed by deleting form-a and adding form-c. The
 * import must undo both changes and bring back the visit's initial details, while a missing file
 * must report failure.
 */
using TorlaDor.Services;

namespace TorlaDor.Tests;

[Collection("app")]
public class ExportServiceTests
{
    [Fact]
    public async Task Import_puts_back_exactly_the_rows_of_the_export()
    {
        using var app = new TestApp(TestApp.Unreachable);
        var path = await app.SeedVisitAsync("R01_visit", TestApp.Observation("form-a", "Excavation"), TestApp.Observation("form-b", "Compaction"));
        var databaseEx = app.Get<ExternalDatabaseService>();
        await databaseEx.DeleteObservationAsync("form-a");
        await databaseEx.SaveConstructionObservationAsync(TestApp.Observation("form-c", "Culvert"));

        var result = await app.Get<ExportService>().ImportExportedDbAsync(path);

        Assert.True(result.Success);
        // The ids 1 and 2 show that the import restores the exported numbering, not ids that
        // continue after form-c.
        Assert.Equal([(1, "form-a"), (2, "form-b")], (await databaseEx.GetAllConstructionObservationsAsync()).Select(o => (o.ConsId, o.FormId)));
        Assert.Equal("uuid-R01_visit", (await databaseEx.GetInitialDetailsByDbNameAsync("R01_visit")).Uuid);
        Assert.False((await app.Get<ExportService>().ImportExportedDbAsync(Path.Combine(app.DataDir, "missing.db3"))).Success);
    }
}
