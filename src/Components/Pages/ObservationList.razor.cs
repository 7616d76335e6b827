/*
 * Lists construction observations as a numbered, clickable list and sends each action either to
 * the observation details page or into a delete flow. The route values Uuid, DbName and
 * selectedProjectCode are carried unchanged into every outgoing details link. OnParametersSetAsync
 * fills the observations field, which BuildRenderTree reads. Adding builds a fresh form id from
 * DbName and the current time, and editing passes the chosen row's FormId and ConsId. Deleting
 * asks for confirmation, removes the row by FormId, reloads the list and starts a database export
 * for DbName.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using TorlaDor.Data;
using TorlaDor.Services;
using Microsoft.Maui.Controls;
using System.Threading.Tasks;

namespace TorlaDor.Components.Pages;

/// <summary>
/// The optional fourth segment binds formId; without it, formId stays null until AddObservation
/// sets it.
/// </summary>
[Route("/observation_list/{Uuid}/{DbName}/{selectedProjectCode}")]
[Route("/observation_list/{Uuid}/{DbName}/{selectedProjectCode}/{formId}")]
public class ObservationList : ComponentBase
{
    [Parameter]
    public string Uuid { get; set; } = default!;

    [Parameter]
    public string DbName { get; set; } = default!;

    [Parameter]
    public string selectedProjectCode { get; set; } = default!;

    [Parameter]
    public string? formId { get; set; }

    [Inject] private NavigationManager NavManager { get; set; } = default!;
    [Inject] private ExternalDatabaseService DatabaseEx { get; set; } = default!;
    [Inject] private ExportService ExportSvc { get; set; } = default!;

    /// <summary>
    /// LoadObservations replaces this list as a whole; an empty list renders the "No observations
    /// found." message instead of rows.
    /// </summary>
    private List<ConstructionObservation> observations = new();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, """
            <style>
                .observation-card {
                    margin: 80px auto 0 auto;
                    background: #f9f9f9;
                    border-radius: 12px;
                    padding: 20px;
                    box-shadow: 0 2px 6px rgba(0,0,0,0.1);
                    max-width: 500px;
                }

                .header-text {
                    font-size: 25px;
                    font-weight: bold;
                    padding-top: 10px;
                    align-items: center;
                }

                .horizontal-layout {
                    display: flex;
                    align-items: center;
                    justify-content: center;
                    margin-top: 10px;
                    margin-bottom: 10px;
                }

                .add-text {
                    font-size: 18px;
                    font-weight: bold;
                }

                .add-button {
                    margin-left: 10px;
                    font-size: 18px;
                    border-radius: 8px;
                    padding: 12px 24px;
                }

                .table-layout {
                    width: 100%;
                    margin-top: 30px;
                    background-color: #000000;
                    padding: 8px;
                    border-collapse: collapse;
                }

                .table-layout th {
                    text-align: center;
                    padding: 5px 10px;
                    color: white;
                    font-size: 18px;
                }

                .listview-container {
                    background-color: #EFEFEF;
                    height: 300px;
                    margin-top: 10px;
                    overflow-y: auto;
                }

                .list-item {
                    padding: 16px 12px;
                    border-bottom: 1px solid #ccc;
                    font-size: 16px;
                    cursor: pointer;
                    display: flex;
                    align-items: center;
                    justify-content: space-between;
                }

                .list-item:hover {
                    background-color: #e0e0e0;
                }

                .list-item:active {
                    background-color: #d0d0d0;
                }

                .obs-text {
                    flex: 1;
                }

                .obs-arrow {
                    color: #999;
                    font-size: 14px;
                    margin-left: 8px;
                }
            </style>
            """);

        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "observation-card");
        builder.AddMarkupContent(3, "<h2 class=\"header-text text-center\">Observation List</h2>\r\n    <hr>\r\n    ");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "horizontal-layout");
        builder.AddMarkupContent(6, "<span class=\"add-text\">Click to add new Observation -> </span>\r\n        ");
        builder.OpenElement(7, "button");
        builder.AddAttribute(8, "class", "btn btn-primary add-button");
        builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddObservation));
        builder.AddContent(10, "ADD");
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(11, "\r\n    ");
        builder.AddMarkupContent(12, "<table class=\"table-layout\"><tr><th>Observation</th></tr></table>\r\n    ");

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "listview-container");

        if (observations.Count == 0)
        {
            builder.AddMarkupContent(15, "<p style=\"text-align:center; color:#aaa; padding:20px;\">No observations found.</p>");
        }
        else
        {
            // Each row reuses sequence numbers 16 to 23 on every iteration, which the renderer
            // accepts inside a loop. The click lambda captures this iteration's own obs, so each
            // row opens the sheet for its own observation.
            foreach (var obs in observations)
            {
                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "class", "list-item");
                builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnObservationClicked(obs)));
                builder.OpenElement(19, "span");
                builder.AddAttribute(20, "class", "obs-text");
                // The shown number is the position from IndexOf plus one, so an entry at index 2
                // with category Wall and item Crack reads "3. Wall - Crack".
                builder.AddContent(21, $"{observations.IndexOf(obs) + 1}. {obs.ObservationCategory} - {obs.ObservationItem}");
                builder.CloseElement();
                builder.AddMarkupContent(22, "\r\n                    ");
                builder.AddMarkupContent(23, "<span class=\"obs-arrow\">⋮</span>");
                builder.CloseElement();
            }
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Runs after the first parameter set and again whenever the route values change, so moving
    /// between lists with other values reloads the data.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        await LoadObservations();
    }

    private async Task LoadObservations()
    {
        observations = await DatabaseEx.GetAllConstructionObservationsAsync();
    }

    /// <summary>
    /// Overwrites the formId parameter field before building the link, so the details URL always
    /// carries a new id, even when the route supplied one.
    /// </summary>
    private void AddObservation()
    {
        this.formId = createFormId(DbName);
        NavManager.NavigateTo($"/observation_details/{Uuid}/{DbName}/{selectedProjectCode}/{formId}", forceLoad: false);
    }

    private async Task OnObservationClicked(ConstructionObservation obs)
    {
        // The returned string is compared against the same button labels, so the labels here and
        // in both checks must stay identical. Cancel or dismissing the sheet matches neither
        // branch and does nothing.
        var action = await Application.Current.MainPage.DisplayActionSheet($"{obs.ObservationCategory} - {obs.ObservationItem}", "Cancel", null, "✏\uFE0F Edit", "🗑\uFE0F Delete");

        if (action == "✏\uFE0F Edit")
        {
            // Editing uses the row's stored FormId plus its ConsId, an extra route segment that
            // the add link does not have.
            NavManager.NavigateTo($"/observation_details/{Uuid}/{DbName}/{selectedProjectCode}/{obs.FormId}/{obs.ConsId}", forceLoad: false);
        }
        else if (action == "🗑\uFE0F Delete")
        {
            await HandleDelete(obs);
        }
    }

    private async Task HandleDelete(ConstructionObservation obs)
    {
        bool confirm = await Application.Current.MainPage.DisplayAlert(
            "Confirm Delete",
            $"Are you sure you want to delete:\n'{obs.ObservationCategory} - {obs.ObservationItem}'?\n\nThis will also delete all linked photos and videos.",
            "Delete",
            "Cancel"
        );

        if (!confirm)
            return;

        // Deletion is keyed by FormId alone; a false result shows the failure alert and leaves the
        // list as it was.
        var success = await DatabaseEx.DeleteObservationAsync(obs.FormId);

        if (success)
        {
            await Application.Current.MainPage.DisplayAlert("Deleted", "Observation and linked files deleted successfully.", "OK");
            // The list is reloaded before the export starts. The export task is discarded rather
            // than awaited, so its completion or failure is not observed here and the re-render
            // does not wait for it.
            await LoadObservations();
            _ = ExportSvc.ExportDatabaseByDbNameAsync(DbName);
            // Forces a render so the reloaded list shows.
            StateHasChanged();
        }
        else
        {
            await Application.Current.MainPage.DisplayAlert("Failed", "Could not delete the observation. Please try again.", "OK");
        }
    }

    #region Supporting Methods

    /// <summary>
    /// Joins the name and the current Unix time in milliseconds with an underscore: DbName "site"
    /// at 1700000000123 ms gives "site_1700000000123". Two calls within the same millisecond give
    /// the same id.
    /// </summary>
    private string createFormId(string dbName)
    {
        long currentTimeMillis = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        return $"{dbName}_{currentTimeMillis}";
    }

    #endregion
}
