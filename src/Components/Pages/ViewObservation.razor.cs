/*
 * Shows the contents of an exported SQLite observation file whose path arrives in the FilePath
 * query value, and offers going home, re-importing for editing, deleting the file, or uploading
 * it. OnInitializedAsync reads the first initial-details row and all observation rows, then clears
 * isLoading. BuildRenderTree chooses a loading line, a no-data line or the full view from
 * isLoading and initialDetails. The action buttons exist only in the full view, so Edit relies on
 * initialDetails being set. Upload shows a busy overlay through LoadingService and, on success,
 * renames the file with a U_ prefix before going home.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using TorlaDor.Data;
using TorlaDor.Services;
using SQLite;
using File = System.IO.File;
using Microsoft.Maui.Controls;

namespace TorlaDor.Components.Pages;

[Route("/view_obs")]
public class ViewObservation : ComponentBase
{
    [Inject] private LoadingService LoadingService { get; set; } = default!;
    [Inject] private UploadService UploadService { get; set; } = default!;
    [Inject] private ExportService ExportService { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;

    /// <summary>
    /// Bound from the FilePath query string value; when absent it stays null, which
    /// OnInitializedAsync treats like a file that does not exist.
    /// </summary>
    [Parameter]
    [SupplyParameterFromQuery]
    public string? FilePath { get; set; }

    /// <summary>
    /// Starts true so the first render, before OnInitializedAsync finishes, shows "Loading..."
    /// rather than "No data found.".
    /// </summary>
    private bool isLoading = true;
    /// <summary>
    /// Stays null when the file is missing, unreadable or has no initial-details row; null selects
    /// the "No data found." branch and hides every action button.
    /// </summary>
    private InitialDetails? initialDetails;
    private List<ConstructionObservation> observations = new();
    /// <summary>
    /// Holds only the file name, without its folder, for the Selected DB File card.
    /// </summary>
    private string selectedFileName = string.Empty;

    /// <summary>
    /// Builds one of three bodies inside the page-wrapper div and, independently of them, the busy
    /// overlay. Sequence numbers are fixed per element so the renderer can match elements between
    /// renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "page-wrapper");
        builder.AddMarkupContent(2, "<h3 style=\"text-align: center; font-weight: bold\">View Observation Details</h3>\r\n    <hr>");

        // Order matters: isLoading is tested before initialDetails, because initialDetails is also
        // null while loading.
        if (isLoading)
        {
            builder.AddMarkupContent(3, "<p style=\"text-align:center; color:#aaa; margin-top:40px;\">Loading...</p>");
        }
        else if (initialDetails == null)
        {
            builder.AddMarkupContent(4, "<p style=\"text-align:center; color:#aaa; margin-top:40px;\">No data found.</p>");
        }
        else
        {
            // Each section is a section-card div; the first holds the selected file name.
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "section-card");
            builder.AddMarkupContent(7, "<p class=\"section-label\">Selected DB File</p>\r\n            ");
            builder.OpenElement(8, "p");
            builder.AddAttribute(9, "class", "section-value");
            builder.AddContent(10, selectedFileName);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "section-card");
            builder.AddMarkupContent(13, "<p class=\"section-label\">Initial Details</p>\r\n            ");
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "detail-grid");

            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "detail-row");
            builder.AddMarkupContent(18, "<span class=\"detail-key\">Province</span>");
            builder.OpenElement(19, "span");
            builder.AddAttribute(20, "class", "detail-val");
            builder.AddContent(21, initialDetails.Province);
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(22, "\r\n                ");

            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "detail-row");
            builder.AddMarkupContent(25, "<span class=\"detail-key\">Project Code</span>");
            builder.OpenElement(26, "span");
            builder.AddAttribute(27, "class", "detail-val");
            // The Project Code row shows the RoadCode field.
            builder.AddContent(28, initialDetails.RoadCode);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "section-card");
            builder.AddMarkupContent(31, "<p class=\"section-label\">Observations</p>");

            if (observations == null || !observations.Any())
            {
                builder.AddMarkupContent(32, "<p style=\"color:#aaa; font-size:14px;\">No observations found.</p>");
            }
            else
            {
                // Numbers count from 1 by index, so the third entry shows "3.".
                for (int i = 0; i < observations.Count; i++)
                {
                    var obs = observations[i];
                    int number = i + 1;

                    // Sequence numbers 33 to 51 repeat for every entry, because they are fixed
                    // positions in the code rather than counters.
                    builder.OpenElement(33, "div");
                    builder.AddAttribute(34, "class", "obs-item");
                    builder.OpenElement(35, "p");
                    builder.AddAttribute(36, "class", "obs-number");
                    builder.AddContent(37, number);
                    builder.AddContent(38, ".");
                    builder.CloseElement();
                    builder.AddMarkupContent(39, "\r\n                        ");
                    builder.OpenElement(40, "div");
                    builder.AddAttribute(41, "class", "obs-details");
                    builder.OpenElement(42, "p");
                    builder.AddAttribute(43, "class", "obs-field");
                    builder.AddMarkupContent(44, "<span class=\"obs-key\">Category:</span> ");
                    builder.AddContent(45, obs.ObservationCategory);
                    builder.CloseElement();
                    builder.AddMarkupContent(46, "\r\n                            ");
                    builder.OpenElement(47, "p");
                    builder.AddAttribute(48, "class", "obs-field");
                    builder.AddMarkupContent(49, "<span class=\"obs-key\">Item:</span> ");
                    builder.AddContent(50, obs.ObservationItem);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();

                    // A divider follows every entry but the last: with three observations, numbers
                    // 1 and 2 get one and number 3 does not.
                    if (number < observations.Count)
                    {
                        builder.AddMarkupContent(51, "<hr class=\"obs-divider\">");
                    }
                }
            }

            builder.CloseElement();

            // The four buttons render only in this branch, which is reached only when
            // initialDetails is non-null.
            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "action-buttons");
            builder.AddMarkupContent(54, "<hr>\r\n            ");

            builder.OpenElement(55, "button");
            builder.AddAttribute(56, "class", "btn-action btn-back");
            builder.AddAttribute(57, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoBack));
            builder.AddContent(58, "BackToList");
            builder.CloseElement();
            builder.AddMarkupContent(59, "\r\n            ");

            builder.OpenElement(60, "button");
            builder.AddAttribute(61, "class", "btn-action btn-edit");
            builder.AddAttribute(62, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, EditObs));
            builder.AddContent(63, "Edit");
            builder.CloseElement();
            builder.AddMarkupContent(64, "\r\n            ");

            builder.OpenElement(65, "button");
            builder.AddAttribute(66, "class", "btn-action btn-delete");
            builder.AddAttribute(67, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteObs));
            builder.AddContent(68, "Delete");
            builder.CloseElement();
            builder.AddMarkupContent(69, "\r\n            ");

            builder.OpenElement(70, "button");
            builder.AddAttribute(71, "class", "btn-action btn-update");
            builder.AddAttribute(72, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UploadObs));
            builder.AddContent(73, "Upload");
            builder.CloseElement();

            builder.CloseElement();
        }

        // The overlay sits outside the state branches and is read from LoadingService on every
        // render, so it appears or disappears only when this component re-renders after Show or
        // Hide.
        if (LoadingService.IsBusy)
        {
            builder.OpenElement(74, "div");
            builder.AddAttribute(75, "class", "loading-overlay");
            builder.OpenElement(76, "div");
            builder.AddAttribute(77, "class", "loading-box");
            builder.OpenElement(78, "p");
            builder.AddAttribute(79, "class", "loading-msg");
            // BusyMessage is the text given to Show, here "Uploading file...".
            builder.AddContent(80, LoadingService.BusyMessage);
            builder.CloseElement();
            builder.AddMarkupContent(81, "\r\n                <div class=\"loading-spinner\"></div>");
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        // The style block is emitted after the wrapper on every render, whatever state is shown.
        builder.AddMarkupContent(82, "\r\n\r\n");
        builder.AddMarkupContent(83, """
            <style>
                .page-wrapper {
                    padding: 16px;
                    padding-top: 65px;
                    max-width: 680px;
                    margin: 0 auto;
                    padding-bottom: 40px;
                }

                .section-card {
                    border-radius: 12px;
                    padding: 10px;
                    margin-bottom: 10px;
                }

                .section-label {
                    font-size: 15px;
                    font-weight: bold;
                    letter-spacing: 1.2px;
                    text-transform: uppercase;
                    color: black;
                    margin-bottom: 10px;
                }

                .section-value {
                    font-size: 15px;
                    color: #888;
                    font-weight: 500;
                }

                .detail-grid {
                    display: flex;
                    flex-direction: column;
                    gap: 8px;
                }

                .detail-row {
                    display: flex;
                    justify-content: space-between;
                    align-items: center;
                    font-size: 14px;
                }

                .detail-key {
                    color: #888;
                    font-weight: 500;
                }

                .detail-val {
                    color: #888;
                    font-weight: 400;
                    text-align: right;
                }

                .obs-item {
                    display: flex;
                    gap: 10px;
                    padding: 6px 0;
                }

                .obs-number {
                    font-size: 15px;
                    font-weight: 700;
                    color: #4fc3f7;
                    min-width: 24px;
                    margin: 0;
                }

                .obs-details {
                    flex: 1;
                }

                .obs-field {
                    font-size: 14px;
                    color: #888;
                    margin: 2px 0;
                }

                .obs-key {
                    font-weight: 600;
                    color: #888;
                }

                .obs-divider {
                    border: none;
                    border-top: 1px solid #2e2e2e;
                    margin: 10px 0;
                }

                .action-buttons {
                    display: flex;
                    gap: 10px;
                    margin-top: 24px;
                    flex-wrap: wrap;
                }

                .btn-action {
                    flex: 1;
                    min-width: 70px;
                    padding: 12px 6px;
                    border-radius: 10px;
                    border: none;
                    font-size: 14px;
                    font-weight: 600;
                    cursor: pointer;
                }

                .action-buttons hr {
                    width: 100%;
                    border: none;
                    border-top: 1px solid #ccc;
                    margin: 0px 0;
                }

                .btn-back {
                    background: #2e2e2e;
                    color: #ccc;
                }

                .btn-edit {
                    background: #1565c0;
                    color: #fff;
                }

                .btn-delete {
                    background: #c62828;
                    color: #fff;
                }

                .btn-update {
                    background: #2e7d32;
                    color: #fff;
                }

                .status-badge {
                    display: inline-block;
                    margin-top: 6px;
                    padding: 3px 10px;
                    border-radius: 20px;
                    font-size: 12px;
                    font-weight: 600;
                    letter-spacing: 0.5px;
                }

                .loading-overlay {
                    position: fixed;
                    inset: 0;
                    background: rgba(0, 0, 0, 0.45);
                    z-index: 9999;
                    display: flex;
                    align-items: center;
                    justify-content: center;
                }

                .loading-box {
                    background: #fff;
                    border-radius: 16px;
                    padding: 32px 40px;
                    display: flex;
                    flex-direction: column;
                    align-items: center;
                    gap: 16px;
                    box-shadow: 0 8px 32px rgba(0,0,0,0.18);
                }

                .loading-msg {
                    font-size: 15px;
                    font-weight: 600;
                    color: #333;
                    margin: 0;
                }

                .loading-spinner {
                    width: 36px;
                    height: 36px;
                    border: 4px solid #e0e0e0;
                    border-top-color: #7EC0EE;
                    border-radius: 50%;
                    animation: spin 0.8s linear infinite;
                }

                @keyframes spin {
                    to { transform: rotate(360deg); }
                }
            </style>
            """);
    }

    /// <summary>
    /// Runs once per component instance, reading the file a single time when the page is created.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // If either check fails, the database is skipped entirely; isLoading must still be cleared
        // here, or the page would stay on "Loading...".
        if (string.IsNullOrEmpty(FilePath) || !File.Exists(FilePath))
        {
            isLoading = false;
            return;
        }

        // Set filename
        selectedFileName = Path.GetFileName(FilePath);

        // Open DB directly without copying
        var db = new SQLiteAsyncConnection(FilePath);
        // Both reads share one try, so a failure in the first skips the second.
        try
        {
            // Only the first InitialDetails row is used; an export with none, or a file that is no
            // database or lacks its tables, renders as "No data found." or without observations.
            initialDetails = await db.Table<InitialDetails>().FirstOrDefaultAsync();
            // All observation rows are read with no filter, in the order the query returns them.
            observations = await db.Table<ConstructionObservation>().ToListAsync();
        }
        catch (Exception ex)
        {
            // The error is only logged. Whatever was read before the failure stays, so
            // initialDetails may be set while observations remains empty.
            Console.WriteLine("Error reading export: " + ex.Message);
        }
        finally
        {
            // Closing releases the handle so the file can later be deleted or renamed by the Delete
            // and Upload actions, also when a query threw.
            await db.CloseAsync(); // release the file handle
        }

        // Cleared after the connection is closed, whether the reads succeeded or not; the
        // framework renders again once this method completes.
        isLoading = false;
    }

    /// <summary>
    /// Returns to the home route without reloading the app.
    /// </summary>
    private void GoBack()
    {
        Navigation.NavigateTo("/", false);
    }

    private async Task EditObs()
    {
        // The import works from FilePath; on failure the result's message is shown and no
        // navigation happens.
        var result = await ExportService.ImportExportedDbAsync(FilePath);

        if (!result.Success)
        {
            await Application.Current.MainPage.DisplayAlert("Error", result.Message, "OK");
            return;
        }

        // The null-forgiving operator holds because the Edit button exists only when
        // initialDetails is non-null. The target route takes the DbName stored in the export's
        // initial-details row.
        Navigation.NavigateTo($"/initial_details/{initialDetails!.DbName}", false);
    }

    /// <summary>
    /// Deletes only the export file at FilePath; in the confirmation alert, Yes returns true and
    /// Cancel returns false.
    /// </summary>
    private async Task DeleteObs()
    {
        bool confirmed = await Application.Current.MainPage.DisplayAlert(
            "Delete",
            "Are you sure you want to delete this export?",
            "Yes",
            "Cancel"
        );

        if (!confirmed) return;

        // After confirmation the export file is removed if present, and the page goes home whether
        // or not it existed.
        if (File.Exists(FilePath))
            File.Delete(FilePath);

        Navigation.NavigateTo("/", false);
    }

    /// <summary>
    /// Uploads the file as it is on disk and, only on success, marks it by renaming it; a failed
    /// upload leaves the name unchanged so the file can be sent again.
    /// </summary>
    private async Task UploadObs()
    {
        // Checked again because the file may have been moved or deleted since the page loaded.
        if (string.IsNullOrEmpty(FilePath) || !File.Exists(FilePath))
        {
            await Application.Current.MainPage.DisplayAlert("Error", "File not found.", "OK");
            return;
        }

        LoadingService.Show("Uploading file...");
        // Requests a render so the overlay shows while the upload is awaited; the request after
        // Hide removes it.
        StateHasChanged();

        // The service's message is shown in both the failure alert and the success alert.
        var (success, message) = await UploadService.UploadFileAsync(FilePath);

        LoadingService.Hide();
        StateHasChanged();

        if (!success)
        {
            await Application.Current.MainPage.DisplayAlert("Upload Failed", message, "OK");
            return;
        }

        // The server accepted the file, so it is renamed with the U_ prefix.
        var folder = Path.GetDirectoryName(FilePath)!;
        // Only the file name is tested for the prefix; the folder from FilePath is kept, so the
        // renamed file stays beside where the original was.
        var original = Path.GetFileName(FilePath);
        // A file already named with U_ is kept as is: "site.db" becomes "U_site.db", while
        // "U_site.db" stays unchanged and is not moved.
        var newName = original.StartsWith("U_") ? original : $"U_{original}";
        var newPath = Path.Combine(folder, newName);

        // The move happens only when the name actually changes, since moving a file onto its own
        // path is not needed.
        if (newName != original)
        {
            // File.Move without an overwrite flag throws when the target exists, so an older U_
            // file of the same name is deleted first and replaced.
            if (File.Exists(newPath))
                File.Delete(newPath);

            File.Move(FilePath, newPath);
        }

        await Application.Current.MainPage.DisplayAlert("Uploaded Successfully!", message, "OK");
        // Navigation happens only after the success alert is dismissed.
        Navigation.NavigateTo("/", false);
    }
}
