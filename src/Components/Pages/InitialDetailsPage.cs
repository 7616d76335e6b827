/*
 * Collects the province, road and visit date that start a survey record, or opens an existing
 * record named by the route's DbName as a read-only form. OnInitializedAsync loads the province
 * list first; in view mode it then loads the stored record and the roads of its province,
 * otherwise it stamps the current local time as the visit date. Changing the province reloads the
 * road list. "Locate Me" reads the device position, asks for nearby roads and fills both selects
 * from the road the user picks. Saving builds a new record with a fresh GUID and a name made from
 * the road code and the time, stores it, and navigates to the observation list for it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices.Sensors;
using TorlaDor.Data;
using TorlaDor.Services;

namespace TorlaDor.Components.Pages;

[Route("/initial_details")]
[Route("/initial_details/{DbName}")]
public class InitialDetailsPage : ComponentBase
{
    /// <summary>
    /// Emitted as raw markup at the start of every render; the class names defined here are the
    /// ones the render tree below assigns.
    /// </summary>
    private const string PageStyles = @"<style>
    .observation-card {
        background: #f9f9f9;
        border-radius: 12px;
        padding: 20px;
        box-shadow: 0 2px 6px rgba(0,0,0,0.1);
        max-width: 500px;
        margin: 60px auto auto auto;
    }

    .title {
        font-size: 22px;
        font-weight: 900;
        margin: 0;
    }

    .header-row {
        display: flex;
        justify-content: space-between;
        align-items: center;
        margin-bottom: 20px;
    }

    .gps-container {
        text-align: center;
        cursor: pointer;
    }

    .gps-button {
        font-size: 28px;
    }

    .gps-text {
        font-size: 17px;
        font-weight: bold;
        margin-top: 4px;
    }

    .form-group {
        margin-bottom: 15px;
    }

    .form-group label {
        font-weight: 950;
        font-size: 18px;
        margin-bottom: 10px;
    }

    .required {
        color: red;
        margin-right: 4px;
    }

    .form-control {
        padding: 10px;
        border-radius: 8px;
        border: 1px solid #ccc;
        font-size: 14px;
    }

    .form-control:disabled {
        background: #f0f0f0;
        color: #555;
        cursor: not-allowed;
        border-color: #ddd;
    }

    select:disabled {
        background: #f0f0f0;
        color: #555;
        cursor: not-allowed;
    }

    .view-mode-banner {
        background: #fff3e0;
        border-left: 4px solid #ff9800;
        padding: 10px 14px;
        border-radius: 6px;
        margin-bottom: 16px;
        font-size: 14px;
        color: #e65100;
        font-weight: 600;
    }

    .btn-save {
        margin-top: 20px;
        flex: 1;
        padding: 12px;
        background-color: #28a745;
        color: white;
        border: none;
        border-radius: 8px;
        font-weight: bold;
        cursor: pointer;
        font-size: 16px;
    }

    .btn-cancel {
        margin-top: 20px;
        flex: 1;
        padding: 12px;
        background-color: #dc3545;
        color: white;
        border: none;
        border-radius: 8px;
        font-weight: bold;
        cursor: pointer;
        font-size: 16px;
    }
</style>";

    /// <summary>
    /// All five services are supplied by dependency injection before OnInitializedAsync runs, so
    /// they are not null once the component is live.
    /// </summary>
    [Inject] private LocateRoadService LocateRoad { get; set; } = default!;
    [Inject] private UserSessionService SessionService { get; set; } = default!;
    [Inject] private NavigationManager NavManager { get; set; } = default!;
    [Inject] private ExternalDatabaseService DatabaseEx { get; set; } = default!;
    [Inject] private InternalDatabaseService DatabaseIn { get; set; } = default!;

    /// <summary>
    /// Provinces are filled once at initialisation. Roads are replaced after a province change,
    /// after a view-mode load, and after a GPS pick.
    /// </summary>
    private List<ApiData> provinces = new();
    private List<ApiData> roads = new();
    /// <summary>
    /// Set only by LoadExistingDetails; stays null if the lookup returns nothing.
    /// </summary>
    private InitialDetails? existingDetails;

    /// <summary>
    /// These hold option values. An empty string selects the placeholder option.
    /// </summary>
    private string selectedProvinceCode = string.Empty;
    private string selectedProjectCode = string.Empty;
    /// <summary>
    /// Kept as a formatted string in the pattern "yyyy-MM-dd HH:mm", not as a DateTime.
    /// </summary>
    private string visitDate = string.Empty;
    private string uuid = string.Empty;
    /// <summary>
    /// Switches the GPS icon to a spinner and stops a second location request from starting while
    /// one is running.
    /// </summary>
    private bool isLocating = false;

    [Parameter]
    public string? DbName { get; set; }

    /// <summary>
    /// A route such as /initial_details/ABC gives view mode; /initial_details leaves DbName null
    /// and gives new-entry mode.
    /// </summary>
    private bool isViewMode => !string.IsNullOrEmpty(DbName);

    /// <summary>
    /// The render tree is built by hand. Each sequence number is fixed to its position in this
    /// method so the diffing can match elements between renders, and the two sides of each branch
    /// use different numbers.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, PageStyles);

        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "observation-card");

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "header-row");

        builder.OpenElement(5, "h2");
        builder.AddAttribute(6, "class", "title");
        builder.AddContent(7, isViewMode ? "Edit Initial Details" : "Initial Details");
        builder.CloseElement();

        // The GPS control exists only when a new record is being entered.
        if (!isViewMode)
        {
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnLocateMeClicked));
            builder.AddAttribute(10, "style", "cursor:pointer;");
            builder.AddAttribute(11, "class", "gps-container");
            if (isLocating)
            {
                // While a lookup runs, a spinning icon and "Locating..." replace the pin icon.
                builder.AddMarkupContent(12, "<i class=\"bi bi-arrow-repeat gps-button\" style=\"font-size:28px; color:var(--mud-palette-primary); animation: spin 1s linear infinite;\"></i>");
                builder.AddMarkupContent(13, "<div class=\"gps-text\">Locating...</div>");
            }
            else
            {
                builder.AddMarkupContent(14, "<i class=\"bi bi-geo-alt gps-button\" style=\"font-size:28px; color:var(--mud-palette-primary);\"></i>");
                builder.AddMarkupContent(15, "<div class=\"gps-text\">Locate Me</div>");
            }
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.AddMarkupContent(16, "<hr>");

        if (isViewMode)
        {
            builder.AddMarkupContent(17, "<div class=\"view-mode-banner\">\n            👁️ View Only — This Initial Details is read-only and cannot be edited.\n        </div>");
        }

        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "form-group");
        builder.AddMarkupContent(20, "<label>Select Province <span class=\"required\">*</span></label>");
        builder.OpenElement(21, "select");
        builder.AddAttribute(22, "class", "form-control");
        // Disabled in view mode, or while the list is still empty, for example before the
        // provinces have loaded.
        builder.AddAttribute(23, "disabled", isViewMode || !provinces.Any());
        builder.AddAttribute(24, "value", selectedProvinceCode);
        // The new code is assigned before OnProvinceChanged runs, because that method reads
        // selectedProvinceCode to fetch the roads.
        builder.AddAttribute(25, "onchange", EventCallback.Factory.CreateBinder<string>(this, async value =>
        {
            selectedProvinceCode = value;
            await OnProvinceChanged();
        }, selectedProvinceCode));
        // Tells the renderer that the onchange handler updates "value", so the browser's current
        // selection is not overwritten with a stale value.
        builder.SetUpdatesAttributeName("value");
        builder.OpenElement(26, "option");
        builder.AddAttribute(27, "value", "");
        builder.AddContent(28, "Select Province");
        builder.CloseElement();
        // The option value is the province code; the visible text is "code - name".
        foreach (var p in provinces)
        {
            builder.OpenElement(29, "option");
            builder.AddAttribute(30, "value", p.ProvinceCode);
            builder.AddContent(31, $"{p.ProvinceCode} - {p.ProvinceName}");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "form-group");
        builder.AddMarkupContent(34, "<label>Select Road <span class=\"required\">*</span></label>");
        builder.OpenElement(35, "select");
        builder.AddAttribute(36, "class", "form-control");
        builder.AddAttribute(37, "disabled", isViewMode || !roads.Any());
        builder.AddAttribute(38, "value", selectedProjectCode);
        // Picking a road only records its code. No further lookup follows.
        builder.AddAttribute(39, "onchange", EventCallback.Factory.CreateBinder<string>(this, value => selectedProjectCode = value, selectedProjectCode));
        builder.SetUpdatesAttributeName("value");
        builder.OpenElement(40, "option");
        builder.AddAttribute(41, "value", "");
        builder.AddContent(42, "Select Road");
        builder.CloseElement();
        foreach (var r in roads)
        {
            builder.OpenElement(43, "option");
            builder.AddAttribute(44, "value", r.RoadCode);
            builder.AddContent(45, $"{r.RoadCode} - {r.RoadName}");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(46, "div");
        builder.AddAttribute(47, "class", "form-group");
        builder.AddMarkupContent(48, "<label>Visit Date <span class=\"required\">*</span></label>");
        builder.OpenElement(49, "input");
        builder.AddAttribute(50, "type", "text");
        builder.AddAttribute(51, "class", "form-control");
        // Read-only, so the user cannot edit the time stamped at initialisation or loaded from the
        // record.
        builder.AddAttribute(52, "readonly", true);
        builder.AddAttribute(53, "value", visitDate);
        builder.AddAttribute(54, "onchange", EventCallback.Factory.CreateBinder<string>(this, value => visitDate = value, visitDate));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(55, "div");
        builder.AddAttribute(56, "class", "form-group");
        builder.AddAttribute(57, "style", "display: flex; gap: 10px; margin-top: 20px;");
        // View mode shows only "Proceed", which calls the same OnSaveClicked; that method branches
        // on isViewMode.
        if (isViewMode)
        {
            builder.OpenElement(58, "button");
            builder.AddAttribute(59, "class", "btn-save");
            builder.AddAttribute(60, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSaveClicked));
            builder.AddContent(61, "Proceed");
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(62, "button");
            builder.AddAttribute(63, "class", "btn-save");
            builder.AddAttribute(64, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSaveClicked));
            builder.AddContent(65, "Save");
            builder.CloseElement();

            builder.OpenElement(66, "button");
            builder.AddAttribute(67, "class", "btn-cancel");
            builder.AddAttribute(68, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancelClicked));
            builder.AddContent(69, "Cancel");
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Provinces are loaded before the view-mode load, so the stored province code can match an
    /// option when the form renders.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        provinces = await DatabaseIn.GetDistinctProvinceAsync();

        if (isViewMode)
        {
            await LoadExistingDetails();
        }
        else
        {
            visitDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
        }
    }

    /// <summary>
    /// Fetches the record by DbName from the external database. If nothing is found it shows an
    /// alert and leaves the form at its defaults. The roads are loaded before the road code is set
    /// so the road select has an option that matches it.
    /// </summary>
    private async Task LoadExistingDetails()
    {
        existingDetails = await DatabaseEx.GetInitialDetailsByDbNameAsync(DbName!);

        if (existingDetails == null)
        {
            await Application.Current!.MainPage!.DisplayAlert("Error", $"No record found for: {DbName}", "OK");
            return;
        }

        uuid = existingDetails.Uuid;
        visitDate = existingDetails.VisitDate;

        selectedProvinceCode = existingDetails.Province;
        roads = await DatabaseIn.GetRoadsByProvinceAsync(selectedProvinceCode);
        selectedProjectCode = existingDetails.RoadCode;

        // Re-renders once all the loaded values have been copied into the form fields.
        StateHasChanged();
    }

    /// <summary>
    /// Does nothing in view mode. Otherwise it drops the current road choice and reloads the roads.
    /// An empty province leaves the road list empty, which disables the road select.
    /// </summary>
    private async Task OnProvinceChanged()
    {
        if (isViewMode) return;

        roads.Clear();
        selectedProjectCode = null;

        if (!string.IsNullOrEmpty(selectedProvinceCode))
        {
            roads = await DatabaseIn.GetRoadsByProvinceAsync(selectedProvinceCode);
        }

        StateHasChanged();
    }

    /// <summary>
    /// Has two paths: view mode writes back the loaded record, and new-entry mode validates, builds
    /// and stores a new record. Any exception on either path ends in the error alert below.
    /// </summary>
    private async Task OnSaveClicked()
    {
        try
        {
            if (isViewMode)
            {
                // Navigates with the loaded record's Uuid, DbName and RoadCode.
                await DatabaseEx.UpdateInitialDetailsAsync(existingDetails!);
                NavManager.NavigateTo($"/observation_list/{existingDetails!.Uuid}/{existingDetails.DbName}/{existingDetails.RoadCode}");
                return;
            }

            // All three fields are required. Whitespace-only values pass this check.
            if (string.IsNullOrEmpty(selectedProvinceCode) ||
                string.IsNullOrEmpty(selectedProjectCode) ||
                string.IsNullOrEmpty(visitDate))
            {
                await Application.Current!.MainPage!.DisplayAlert(
                    "Validation Error",
                    "Please fill all the required fields",
                    "OK");
                return;
            }

            // The name is the trimmed road code, an underscore, then the local time to the second
            // with hyphens. For example, road " R12 " gives "R12_yyyy-MM-dd-HH-mm-ss" filled in
            // with the current time.
            string dbName = $"{selectedProjectCode.Trim()}_{DateTime.Now:yyyy-MM-dd-HH-mm-ss}";

            // A new GUID is made on each successful validation, so each save creates a distinct
            // record id.
            uuid = Guid.NewGuid().ToString();

            InitialDetails details = new InitialDetails
                {
                    Uuid = uuid,
                    DbName = dbName,
                    Username = SessionService.GetEmail(),
                    Province = selectedProvinceCode,
                    RoadCode = selectedProjectCode,
                    VisitDate = visitDate
                };

            await DatabaseEx.SaveInitialDetailsAsync(details);

            await Application.Current!.MainPage!.DisplayAlert(
                "Success",
                "Data saved successfully",
                "OK");

            // Passes the new uuid, the generated name and the road code to the observation list,
            // in the same order as the view-mode path.
            NavManager.NavigateTo($"/observation_list/{uuid}/{dbName}/{selectedProjectCode}");
        }
        catch (Exception ex)
        {
            await Application.Current!.MainPage!.DisplayAlert("Error", "Failed to save: " + ex.Message, "OK");
        }
    }

    /// <summary>
    /// Goes back to the root page only if the user answers "Yes"; "No" leaves the form as it is.
    /// </summary>
    private async Task OnCancelClicked()
    {
        bool confirm = await Application.Current!.MainPage!.DisplayAlert(
            "Cancel",
            "Are you sure you want to cancel?",
            "Yes",
            "No");

        if (confirm)
        {
            NavManager.NavigateTo("/");
        }
    }

    /// <summary>
    /// Flow: device position, then nearby roads from the API, then an action sheet for the user's
    /// choice, then both selects filled. Each early return still passes through finally.
    /// </summary>
    private async Task OnLocateMeClicked()
    {
        if (isViewMode || isLocating)
            return;

        try
        {
            // The re-render here shows the spinner before the first await that may block for a
            // while.
            isLocating = true;
            StateHasChanged();

            // Asks for medium accuracy and gives up after 10 seconds.
            var request = new GeolocationRequest
                {
                    DesiredAccuracy = GeolocationAccuracy.Medium,
                    Timeout = TimeSpan.FromSeconds(10)
                };

            var location = await Geolocation.Default.GetLocationAsync(request);

            if (location == null)
            {
                await Application.Current!.MainPage!.DisplayAlert(
                    "Location Error",
                    "Could not get your location. Please try again.",
                    "OK");
                return;
            }

            var apiResults = await LocateRoad.GetNearByRoads(location.Latitude, location.Longitude);

            if (apiResults == null || !apiResults.Any())
            {
                await Application.Current!.MainPage!.DisplayAlert(
                    "No Roads Found",
                    "No roads found near your current location.",
                    "OK");
                return;
            }

            // Labels use the same "code - name" format as the select options; the match below
            // depends on that format.
            var options = apiResults.Select(r => $"{r.RoadCode} - {r.RoadName}").ToArray();

            string selected = await Application.Current!.MainPage!.DisplayActionSheet(
                "Nearby Roads", "Cancel", null, options);

            // The action sheet returns the cancel text when the user cancels, and may return null
            // when it is dismissed.
            if (string.IsNullOrEmpty(selected) || selected == "Cancel")
                return;

            // The choice is matched back by its label. If two roads share a label, the first one
            // wins.
            var selectedRoad = apiResults.First(r => $"{r.RoadCode} - {r.RoadName}" == selected);

            // The province comes from the chosen road, and its roads are reloaded before the road
            // code is set so the road select contains the chosen code.
            selectedProvinceCode = selectedRoad.ProvinceCode;
            roads = await DatabaseIn.GetRoadsByProvinceAsync(selectedProvinceCode);
            selectedProjectCode = selectedRoad.RoadCode;

            StateHasChanged();
        }
        catch (FeatureNotSupportedException)
        {
            await Application.Current!.MainPage!.DisplayAlert("Not Supported", "GPS is not supported on this device.", "OK");
        }
        catch (PermissionException)
        {
            await Application.Current!.MainPage!.DisplayAlert("Permission Denied", "Location permission is required. Please enable it in Settings.", "OK");
        }
        catch (Exception ex)
        {
            await Application.Current!.MainPage!.DisplayAlert("Error", "Location failed: " + ex.Message, "OK");
        }
        finally
        {
            // Runs after success, early returns and exceptions alike, so the spinner is always
            // cleared.
            isLocating = false;
            StateHasChanged();
        }
    }
}
