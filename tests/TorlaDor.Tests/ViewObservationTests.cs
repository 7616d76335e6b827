/*
 * Tests for the page that shows one exported visit file, reached through a FilePath query
 * parameter. They cover showing the visit's details, Edit copying the visit back into the working
 * database, and Delete asking for confirmation first. They also cover Upload sending the file to
 * the server fixture and renaming it, a failed upload against an unreachable URL, and the server
 * refusing an empty file. Pages load in the background, so the tests wait for content before
 * asserting or clicking.
 */
using TorlaDor.Components.Pages;
using TorlaDor.Services;

namespace TorlaDor.Tests;

[Collection("app")]
public class ViewObservationTests(RoadsApiServer server)
{
    [Fact]
    public async Task A_saved_visit_shows_its_details_and_Edit_reopens_it_in_the_working_database()
    {
        using var app = new TestApp(server.Url);
        await app.LogInAndDownloadAsync();
        // The working database is cleared after the export, so Edit can only find the observation
        // by reading it back from the exported file.
        var path = await app.SeedVisitAsync("R01_visit", TestApp.Observation("form-a", "Excavation"));
        var databaseEx = app.Get<ExternalDatabaseService>();
        await databaseEx.clearExternalDatabase();

        // The path is escaped because it contains path separators that would otherwise break the
        // query string.
        var page = app.RenderAt<ViewObservation>("/view_obs?FilePath=" + Uri.EscapeDataString(path));
        page.WaitForAssertion(() => Assert.Equal("R01_visit.db3", page.Find(".section-value").TextContent));
        Assert.Equal(["P1", "R01"], page.FindAll(".detail-val").Select(v => v.TextContent));
        Assert.Contains("Excavation", page.Find(".obs-details").TextContent);

        await page.ClickAsync(".btn-edit");
        Assert.Equal("http://localhost/initial_details/R01_visit", app.Uri);

        var details = app.Render<InitialDetailsPage>(ps => ps.Add(p => p.DbName, "R01_visit"));
        // The disabled selects hold the province and road of the reopened visit.
        details.WaitForAssertion(() => Assert.Equal(["P1", "R01"], details.FindAll("select[disabled]").Select(s => s.GetAttribute("value"))));
        await details.ClickAsync(".btn-save");
        // The list route is built from the visit's uuid, its db name and its road code.
        Assert.Equal("http://localhost/observation_list/uuid-R01_visit/R01_visit/R01", app.Uri);
        Assert.Equal("form-a", Assert.Single(await databaseEx.GetAllConstructionObservationsAsync()).FormId);
    }

    [Fact]
    public async Task Delete_removes_the_saved_visit_only_when_confirmed()
    {
        using var app = new TestApp(server.Url);
        var path = await app.SeedVisitAsync("R01_visit");
        var page = app.RenderAt<ViewObservation>("/view_obs?FilePath=" + Uri.EscapeDataString(path));

        // Only the first confirmation gets Cancel. The second finds the queue empty and gets the
        // first button offered, so that button must be the one that confirms the delete.
        app.Answers.Enqueue("Cancel");
        page.WaitForElement(".btn-delete");
        await page.ClickAsync(".btn-delete");
        Assert.True(File.Exists(path));

        await page.ClickAsync(".btn-delete");
        Assert.False(File.Exists(path));
        // A confirmed delete navigates back to the root page.
        Assert.Equal("http://localhost/", app.Uri);
    }

    [Fact]
    public async Task Upload_sends_the_file_and_marks_it_uploaded_until_the_visit_changes()
    {
        using var app = new TestApp(server.Url);
        var path = await app.SeedVisitAsync("R01_visit", TestApp.Observation("form-a", "Excavation"));
        // The bytes are read before uploading because a successful upload renames the file with a
        // U_ prefix.
        var sent = File.ReadAllBytes(path);
        var page = app.RenderAt<ViewObservation>("/view_obs?FilePath=" + Uri.EscapeDataString(path));

        page.WaitForElement(".btn-update");
        await page.ClickAsync(".btn-update");

        // The server reports the byte count it received, so the message must match the sent
        // length.
        Assert.Equal($"Uploaded Successfully!\n\nR01_visit.db3 received, {sent.Length} bytes", app.LastDialog);
        Assert.Equal(sent, File.ReadAllBytes(Path.Combine(server.UploadDir, "R01_visit.db3")));
        var export = app.Get<ExportService>();
        var listed = Assert.Single(await export.GetExportedDatabasesAsync());
        Assert.Equal(("U_R01_visit.db3", "UPLOADED"), (listed.FileName, listed.StatusLabel));

        // Exporting the same visit again writes it under its plain name and marks it PENDING,
        // replacing the uploaded entry.
        await export.ExportDatabaseByDbNameAsync("R01_visit");
        listed = Assert.Single(await export.GetExportedDatabasesAsync());
        Assert.Equal(("R01_visit.db3", "PENDING"), (listed.FileName, listed.StatusLabel));
    }

    [Fact]
    public async Task A_failed_upload_leaves_the_file_name_as_it_was()
    {
        using var app = new TestApp(TestApp.Unreachable);
        var path = await app.SeedVisitAsync("R01_visit");
        var page = app.RenderAt<ViewObservation>("/view_obs?FilePath=" + Uri.EscapeDataString(path));

        page.WaitForElement(".btn-update");
        await page.ClickAsync(".btn-update");

        // The failed upload must not rename the file, so it still exists under its own name and
        // stays PENDING.
        Assert.StartsWith("Upload Failed\n\nCould not upload the file:", app.LastDialog);
        Assert.True(File.Exists(path));
        Assert.Equal("PENDING", Assert.Single(await app.Get<ExportService>().GetExportedDatabasesAsync()).StatusLabel);
    }

    [Fact]
    public async Task The_server_refuses_an_empty_file()
    {
        using var app = new TestApp(server.Url);
        var empty = Path.Combine(app.DataDir, "empty.db3");
        File.WriteAllBytes(empty, []);

        // UploadService is called directly, bypassing the page, and returns a success flag
        // together with the server's message.
        Assert.Equal((false, "No file, or an empty file, was sent."), await app.Get<UploadService>().UploadFileAsync(empty));
    }
}
