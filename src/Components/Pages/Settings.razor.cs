/*
 * Settings page that offers a single download of reference data from the server and a link back to
 * the home route. DownloadData first requires a logged-in session, then runs the roads fetch and
 * the construction-type fetch one after the other. It records a preference flag only when both
 * report success. The isLoading field drives the button's disabled state and its label, and an
 * explicit render follows each time it is set before and reset after the fetches.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using TorlaDor.Services;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;

namespace TorlaDor.Components.Pages;

[Route("/settings")]
public class Settings : ComponentBase
{
    [Inject] private NavigationManager NavigationManager { get; set; } = default!;
    [Inject] private ConstructionTypeService ConstructionTypeApi { get; set; } = default!;
    [Inject] private ApiDataService ApiData { get; set; } = default!;
    [Inject] private UserSessionService UserSessionService { get; set; } = default!;

    private bool isLoading = false;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, """
            <style>
                .center-container {
                    display: flex;
                    justify-content: center;
                }

                @media (min-width: 768px) {
                    .center-container button {
                        width: 400px !important;
                    }
                }

                @media (max-width: 767px) {
                    .center-container button {
                        width: 100% !important;
                        max-width: 100%;
                    }
                }
            </style>
            """);

        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "style", "padding-top: 60px; padding-bottom: 90px;");
        builder.AddMarkupContent(3, "<h3 style=\"text-align: center; font-weight:bold\">Settings</h3>\r\n    <hr>\r\n\r\n    ");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "center-container");
        builder.OpenElement(6, "button");
        builder.AddAttribute(7, "class", "btn btn-secondary px-4 py-2 w-100 w-md-auto");
        builder.AddAttribute(8, "style", "max-width: 400px;");
        builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DownloadData));
        // Blazor drops a boolean attribute whose value is false, so the button is clickable except
        // while isLoading is true, which blocks a second download while one is running.
        builder.AddAttribute(10, "disabled", isLoading);
        if (isLoading)
        {
            builder.AddMarkupContent(11, "<span>Downloading...</span>");
        }
        else
        {
            builder.AddMarkupContent(12, "<span>Download Data From Server</span>");
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(13, "\r\n\r\n    ");

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "style", "text-align:center; margin-top:30px;");
        builder.OpenElement(16, "button");
        builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoBack));
        builder.AddAttribute(18, "type", "button");
        builder.AddAttribute(19, "style", "border:none; background:none; text-decoration:underline; color:blue;");
        builder.AddMarkupContent(20, "<small>Back to Home</small>");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    private async Task DownloadData()
    {
        // Without a session the method returns before touching isLoading, so the button never
        // enters the downloading state.
        if (!UserSessionService.IsUserLoggedIn())
        {
            await Application.Current.MainPage.DisplayAlert(
                "Login Required", 
                "Please login first to sync data from server", 
                "OK");
            return;
        }

        isLoading = true;
        // Renders at once so "Downloading..." and the disabled button show before the first await.
        StateHasChanged();

        try
        {
            // Fetch road names
            bool roadsSaved = await ApiData.FetchAndSaveApiDataAsync();
            // Fetch construction types
            bool constructionTypesSaved = await ConstructionTypeApi.FetchAndSaveConstructionTypeAsync();

            // The second fetch runs even when the first returned false, so one may save while the
            // other fails. Only when both return true is the flag set to 1; otherwise a single
            // error alert is shown.
            if (roadsSaved && constructionTypesSaved)
            {
                Preferences.Set("download_from_server", 1);
                await Application.Current.MainPage.DisplayAlert("Success", "Data fetched successfully", "OK");
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert("Error", "Failed to fetch data from server", "OK");
            }
        }
        catch (Exception ex)
        {
            // An exception from either fetch ends up here with its message in the alert, including
            // one that skips the second fetch.
            await Application.Current.MainPage.DisplayAlert("Error", $"Error: {ex.Message}", "OK");
        }
        finally
        {
            // Runs on success, failure and exception alike, re-enabling the button.
            isLoading = false;
            StateHasChanged();
        }
    }

    private void GoBack()
    {
        NavigationManager.NavigateTo("/", forceLoad: false);
    }
}
