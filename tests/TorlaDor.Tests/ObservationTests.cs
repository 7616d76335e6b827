/*
 * Drives the observation form and list over a seeded visit. The first test saves a new observation
 * with a GPS fix and a 1600 by 900 camera photo, then checks the stored row, the shrunk photo with
 * its note and the exported position. The second edits a seeded observation and removes its photo,
 * and the third opens and deletes entries from the list. File here names TorlaDor.Data.File, the
 * app's stored attachment row.
 */
using SkiaSharp;
using TorlaDor.Components.Pages;
using TorlaDor.Services;
using File = TorlaDor.Data.File;

namespace TorlaDor.Tests;

[Collection("app")]
public class ObservationTests(RoadsApiServer server)
{
    [Fact]
    public async Task An_observation_is_saved_with_its_shrunk_photo_and_the_visit_is_exported()
    {
        // The fix 27.351,84.351,150,5 gives latitude, longitude, altitude and accuracy, and the
        // first three reappear in the saved row.
        using var app = new TestApp(server.Url, geolocation: "27.351,84.351,150,5", cameraPhoto: TestApp.WritePhoto(1600, 900));
        await app.LogInAndDownloadAsync();
        await app.SeedVisitAsync("R01_visit");
        var page = app.Render<ObservationDetails>(ps => ps
            .Add(p => p.Uuid, "uuid-R01_visit").Add(p => p.DbName, "R01_visit").Add(p => p.selectedProjectCode, "R01").Add(p => p.formId, "R01_visit_1"));
        // The category options load after rendering, so the test waits for Pavement before saving.
        page.WaitForElement("option[value=Pavement]");

        await page.ClickAsync(".btn-save");
        Assert.Equal("Validation Error\n\nPlease fill all required fields and capture location.", app.LastDialog);

        // The three selects are category, item and quality rating in that order, which the index
        // passed to ChangeAsync follows.
        await page.ChangeAsync("select", "Pavement");
        await page.ChangeAsync("select", "Base Course", 1);
        await page.ChangeAsync("select", "Very Good", 2);
        await page.ClickAsync(".section-header");
        await page.ClickAsync(".image-btn");
        page.WaitForAssertion(() => Assert.Single(page.FindAll(".image-preview-item img")));
        await page.ClickAsync(".image-preview-item");
        await page.ChangeAsync(".modal-content input", "Crack at edge");
        await page.ClickAsync(".close-modal-btn");
        await page.ClickAsync(".btn-save");

        Assert.Equal("Success\n\nData saved successfully", app.LastDialog);
        Assert.Equal("http://localhost/observation_list/uuid-R01_visit/R01_visit/R01/R01_visit_1", app.Uri);
        var databaseEx = app.Get<ExternalDatabaseService>();
        var saved = Assert.Single(await databaseEx.GetAllConstructionObservationsAsync());
        Assert.Equal(("R01_visit_1", "Pavement", "Base Course", "Very Good", 27.351, 84.351, 150.0),
            (saved.FormId, saved.ObservationCategory, saved.ObservationItem, saved.QualityRating, saved.Latitude, saved.Longitude, saved.Altitude));
        var photo = Assert.Single(await databaseEx.GetFilesByFormIdAsync("R01_visit_1"));
        Assert.Equal(("camera.png", "Crack at edge"), (photo.FileName, photo.FileNote));
        using var jpeg = SKBitmap.Decode(photo.FileB);
        // Scaling by 1024 / 1600 = 0.64 turns the 900 px height into 576, so the photo keeps its
        // aspect ratio.
        Assert.Equal((1024, 576), (jpeg.Width, jpeg.Height));
        // The save also refreshes the visit's export, which now holds the one saved position.
        Assert.Equal([(27.351, 84.351)], await app.ExportedPositionsAsync(1));
    }

    [Fact]
    public async Task Editing_an_observation_updates_it_and_drops_a_removed_photo()
    {
        using var app = new TestApp(server.Url);
        await app.LogInAndDownloadAsync();
        await app.SeedVisitAsync("R01_visit", TestApp.Observation("form-a", "Excavation"));
        var databaseEx = app.Get<ExternalDatabaseService>();
        // This photo is linked by FormId to form-a, and the remove button must delete it when the
        // form is saved.
        await databaseEx.SaveFilesAsync([new File { FormId = "form-a", FileName = "a.jpg", FileType = "image/jpeg", FileB = [1, 2] }]);
        var page = app.Render<ObservationDetails>(ps => ps
            .Add(p => p.Uuid, "u").Add(p => p.DbName, "R01_visit").Add(p => p.selectedProjectCode, "R01").Add(p => p.formId, "form-a").Add(p => p.ConsId, 1));

        Assert.Equal("Edit Observation Details", page.Find("h2").TextContent);
        page.WaitForAssertion(() => Assert.Equal(["Earthwork", "Excavation", "Good"], page.FindAll("select").Select(s => s.GetAttribute("value"))));
        await page.ChangeAsync("select", "Poor", 2);
        await page.ClickAsync(".remove-image-btn");
        await page.ClickAsync(".btn-save");

        Assert.Equal("Success\n\nData updated successfully", app.LastDialog);
        var updated = Assert.Single(await databaseEx.GetAllConstructionObservationsAsync());
        // With no geolocation setting, the edit keeps the stored latitude 27.351 from the seeded
        // observation.
        Assert.Equal((1, "Poor", 27.351), (updated.ConsId, updated.QualityRating, updated.Latitude));
        Assert.Empty(await databaseEx.GetFilesByFormIdAsync("form-a"));
    }

    [Fact]
    public async Task The_list_opens_an_observation_or_deletes_it_with_its_files_and_refreshes_the_export()
    {
        using var app = new TestApp(server.Url);
        // Moving form-b to latitude 27.36 lets the final export check tell the remaining
        // observation apart.
        await app.SeedVisitAsync("R01_visit", TestApp.Observation("form-a", "Excavation"), TestApp.Observation("form-b", "Compaction", 27.36));
        var databaseEx = app.Get<ExternalDatabaseService>();
        await databaseEx.SaveFilesAsync([new File { FormId = "form-a", FileB = [1] }, new File { FormId = "form-b", FileB = [2] }]);
        var page = app.Render<ObservationList>(ps => ps.Add(p => p.Uuid, "u").Add(p => p.DbName, "R01_visit").Add(p => p.selectedProjectCode, "R01"));
        page.WaitForAssertion(() => Assert.Equal(["1. Earthwork - Excavation", "2. Earthwork - Compaction"], page.FindAll(".obs-text").Select(t => t.TextContent)));

        // Answers must match the action sheet's buttons exactly, including the emoji and its
        // U+FE0F variation selector.
        app.Answers.Enqueue("✏\uFE0F Edit");
        // Index 1 opens the second item, form-b, whose ConsId 2 ends the route.
        await page.ClickAsync(".list-item", 1);
        Assert.Equal("http://localhost/observation_details/u/R01_visit/R01/form-b/2", app.Uri);

        app.Answers.Enqueue("🗑\uFE0F Delete");
        // The second queued answer accepts the confirmation that follows the action sheet.
        app.Answers.Enqueue("Delete");
        await page.ClickAsync(".list-item");

        Assert.Equal("Deleted\n\nObservation and linked files deleted successfully.", app.LastDialog);
        Assert.Equal(["1. Earthwork - Compaction"], page.FindAll(".obs-text").Select(t => t.TextContent));
        Assert.Empty(await databaseEx.GetFilesByFormIdAsync("form-a"));
        Assert.Single(await databaseEx.GetFilesByFormIdAsync("form-b"));
        // Deleting form-a again returns false, which shows that its row is gone.
        Assert.False(await databaseEx.DeleteObservationAsync("form-a"));
        // Only form-b's position is left in the refreshed export: latitude 27.36, set here, with
        // the default longitude 84.351.
        Assert.Equal([(27.36, 84.351)], await app.ExportedPositionsAsync(1));
    }
}
