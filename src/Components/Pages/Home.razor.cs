/*
 * Renders the app's root page as a hand-built render tree. On first initialization it asks
 * ExportService for the exported databases and shows a loading message while waiting. It then
 * shows either an empty-state prompt or one card per entry, each card with a View button. A
 * floating plus button clears the external database and moves on to the initial-details page, and
 * a fixed bottom bar links to Home, Map and Settings. All navigation passes through two guards
 * over UserSessionService: NavigateIfReady needs a logged-in user and a completed server download,
 * while NavigateIfLoggedIn needs login only. When a check fails, the guard shows a MAUI alert
 * instead of navigating.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using TorlaDor.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace TorlaDor.Components.Pages
{
    [Route("/")]
    public class Home : ComponentBase
    {  
        /// <summary>
        /// Set around the load. While true, the render shows only the loading text, even if a list
        /// is already held.
        /// </summary>
        private bool isLoading = false;

        [Inject] private NavigationManager NavManager { get; set; } = default!;
        [Inject] private ExportService ExportSvc { get; set; } = default!;

        /// <summary>
        /// Used only by ToggleFab, to clear the external database before a new observation is
        /// started.
        /// </summary>
        [Inject] private ExternalDatabaseService DatabaseEx { get; set; } = default!;
        private bool FabOpen = false;
        /// <summary>
        /// Stays null until the first load finishes. Null and an empty list both render the empty
        /// state.
        /// </summary>
        private List<ExportedDbInfo> exportedDbs = null;

        /// <summary>
        /// Emitted as raw markup at the top of every render, so these styles travel with the
        /// component. The .fab bottom offset of 65px equals the .bottom-nav height, which puts the
        /// button just above the bar. Its z-index of 1001 keeps it over the bar's 1000.
        /// </summary>
        private const string PageStyle = @"<style>
    .page-wrapper {
        padding: 60px 16px 60px 16px;
    }

    .obs-card {
        background: #ffffff;
        border: 0.5px solid #e0e0e0;
        border-radius: 12px;
        padding: 16px;
        margin-bottom: 12px;
        display: flex;
        justify-content: space-between;
        align-items: center;
    }

    .obs-card-info {
        flex: 1;
    }

    .obs-card-title {
        font-size: 15px;
        font-weight: 500;
        color: #111;
        margin: 0 0 4px 0;
    }

    .obs-card-meta {
        font-size: 12px;
        color: #888;
        margin: 0;
    }

    .status-badge {
        display: inline-block;
        margin-top: 6px;
        padding: 3px 10px;
        border-radius: 20px;
        font-size: 11px;
        font-weight: 600;
        letter-spacing: 0.5px;
    }

    .view-btn {
        background: #7EC0EE;
        color: #fff;
        border: none;
        border-radius: 8px;
        padding: 8px 16px;
        font-size: 13px;
        font-weight: 500;
        cursor: pointer;
        white-space: nowrap;
    }

    .empty-state {
        display: flex;
        flex-direction: column;
        align-items: center;
        justify-content: center;
        min-height: 300px;
        text-align: center;
        color: #888;
        padding: 32px 24px;
    }

    .empty-icon {
        width: 90px;
        height: 90px;
        margin-bottom: 20px;
        opacity: 0.35;
    }

    .empty-title {
        font-size: 16px;
        font-weight: 500;
        color: #444;
        margin: 0 0 8px 0;
    }

    .empty-subtitle {
        font-size: 13px;
        color: #aaa;
        margin: 0;
        line-height: 1.6;
    }

    .fab {
        position: fixed;
        bottom: 65px; 
        left: 50%;
        transform: translateX(-50%);
        width: 60px;
        height: 60px;
        border-radius: 50%;
        background: #7EC0EE;
        border: 3px solid #ffffff; 
        cursor: pointer;
        display: flex;
        align-items: center;
        justify-content: center;
        box-shadow: 0 4px 16px rgba(126,192,238,0.5);
        z-index: 1001;
    }

    .bottom-nav {
        position: fixed;
        bottom: 0;
        left: 0;
        right: 0;
        z-index: 1000;
        display: flex;
        justify-content: space-around;
        align-items: center;
        background: #ffffff;
        border-top: 1px solid #e0e0e0;
        height: 65px;
        padding: 0 8px;
    }

    .bottom-nav-item {
        flex: 1;
        display: flex;
        flex-direction: column;
        align-items: center;
        justify-content: center;
        text-decoration: none;
        color: #7EC0EE;
        font-size: 11px;
        font-weight: 500;
        gap: 3px;
        padding: 8px 4px;
        border-radius: 12px;
        cursor: pointer;
    }

    .bottom-nav-icon img {
        width: 26px;
        height: 26px;
        object-fit: contain;
    }
</style>

";

        /// <summary>
        /// Inline font sizes on the title and subtitle override the class sizes: 18px instead of
        /// 16px, and 15px instead of 13px.
        /// </summary>
        private const string EmptyStateMarkup =
            "<div class=\"empty-state\">" +
            "<svg class=\"empty-icon\" style=\"width:90px; height:90px;\" viewBox=\"0 0 64 64\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\">" +
            "<rect x=\"8\" y=\"16\" width=\"48\" height=\"36\" rx=\"6\" stroke=\"#aaa\" stroke-width=\"2.5\"></rect>\n" +
            "<path d=\"M22 32h20M22 40h12\" stroke=\"#aaa\" stroke-width=\"2.5\" stroke-linecap=\"round\"></path>\n" +
            "<path d=\"M32 8v8\" stroke=\"#aaa\" stroke-width=\"2.5\" stroke-linecap=\"round\"></path></svg>\n" +
            "<p class=\"empty-title\" style=\"font-size:18px;\">No observations yet</p>\n" +
            "<p class=\"empty-subtitle\" style=\"font-size:15px;\">Tap the + button below to add your first observation.</p></div>";

        /// <summary>
        /// Draws the plus sign as two white strokes crossing at the centre of a 24 by 24 box.
        /// </summary>
        private const string FabIconMarkup =
            "<svg width=\"24\" height=\"24\" viewBox=\"0 0 24 24\" fill=\"none\">" +
            "<line x1=\"12\" y1=\"5\" x2=\"12\" y2=\"19\" stroke=\"white\" stroke-width=\"2.5\" stroke-linecap=\"round\"></line>\n" +
            "<line x1=\"5\" y1=\"12\" x2=\"19\" y2=\"12\" stroke=\"white\" stroke-width=\"2.5\" stroke-linecap=\"round\"></line></svg>";

        /// <summary>
        /// Sequence numbers are fixed constants, which Blazor's diff uses to match frames between
        /// renders. Each card inside the loop reuses the same numbers 6 to 29, so without keys the
        /// cards are matched by position.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, PageStyle);

            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "page-wrapper");
            // Three-way choice: loading wins, then the empty state, then the list.
            if (isLoading)
            {
                builder.AddMarkupContent(3, "<p style=\"text-align:center; color:#aaa; margin-top: 40px;\">Loading...</p>");
            }
            else if (exportedDbs == null || !exportedDbs.Any())
            {
                builder.AddMarkupContent(4, EmptyStateMarkup);
            }
            else
            {
                builder.AddMarkupContent(5, "<h3 style=\"text-align: center; font-weight: bold\">List of Observation</h3>\n<hr>");
                foreach (var db in exportedDbs)
                {
                    // Each card is a flex row: an info column on the left holding the title, the
                    // meta line and the badge, and the View button on the right.
                    builder.OpenElement(6, "div");
                    builder.AddAttribute(7, "class", "obs-card");

                    builder.OpenElement(8, "div");
                    builder.AddAttribute(9, "class", "obs-card-info");

                    builder.OpenElement(10, "p");
                    builder.AddAttribute(11, "class", "obs-card-title");
                    // AddContent writes the file name as text, so Blazor HTML-encodes it rather
                    // than treating it as markup.
                    builder.AddContent(12, db.FileName);
                    builder.CloseElement();
                    builder.AddMarkupContent(13, "\n");

                    builder.OpenElement(14, "p");
                    builder.AddAttribute(15, "class", "obs-card-meta");
                    // Produces a two-digit day, an abbreviated month name, a four-digit year and a
                    // 12-hour time with AM/PM. Month and AM/PM text follow the current culture.
                    builder.AddContent(16, db.ExportedAt.ToString("dd MMM yyyy, hh:mm tt"));
                    builder.AddMarkupContent(17, " · ");
                    builder.AddContent(18, db.FileSizeKb);
                    builder.AddContent(19, " KB");
                    builder.CloseElement();
                    builder.AddMarkupContent(20, "\n");

                    builder.OpenElement(21, "span");
                    builder.AddAttribute(22, "class", "status-badge");
                    // Badge colours come from the entry itself and are interpolated straight into
                    // the inline style.
                    builder.AddAttribute(23, "style", $"background:{db.StatusBg}; color:{db.StatusColor};");
                    builder.AddContent(24, db.StatusLabel);
                    builder.CloseElement();

                    builder.CloseElement();
                    builder.AddMarkupContent(25, "\n");

                    builder.OpenElement(26, "button");
                    builder.AddAttribute(27, "class", "view-btn");
                    // The foreach variable is fresh on each iteration, so each button's lambda
                    // keeps its own entry's FilePath.
                    builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewDb(db.FilePath)));
                    builder.AddContent(29, "View");
                    builder.CloseElement();

                    builder.CloseElement();
                }
            }
            // Closes page-wrapper. The button and nav below are outside it and are placed by their
            // own fixed positioning.
            builder.CloseElement();
            builder.AddMarkupContent(30, "\n\n");

            builder.OpenElement(31, "button");
            builder.AddAttribute(32, "class", "fab");
            // The handler returns a Task, so the callback awaits ToggleFab and re-renders when it
            // completes.
            builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleFab));
            builder.AddAttribute(34, "aria-label", "Add new");
            builder.AddMarkupContent(35, FabIconMarkup);
            builder.CloseElement();
            builder.AddMarkupContent(36, "\n\n");

            builder.OpenElement(37, "nav");
            builder.AddAttribute(38, "class", "bottom-nav");

            // Home goes through the stricter guard, so it also needs a finished download. Map and
            // Settings need only login, which keeps Settings reachable for doing the download.
            builder.OpenElement(39, "a");
            builder.AddAttribute(40, "class", "bottom-nav-item");
            builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigateIfReady("/")));
            builder.AddAttribute(42, "aria-label", "Home");
            builder.AddMarkupContent(43, "<div class=\"bottom-nav-icon\"><img src=\"icons/home.png\" alt=\"Home\"></div>\n");
            builder.AddMarkupContent(44, "<span>Home</span>");
            builder.CloseElement();
            builder.AddMarkupContent(45, "\n");

            builder.OpenElement(46, "a");
            builder.AddAttribute(47, "class", "bottom-nav-item");
            builder.AddAttribute(48, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigateIfLoggedIn("/leafletmap")));
            builder.AddAttribute(49, "aria-label", "Map");
            builder.AddMarkupContent(50, "<div class=\"bottom-nav-icon\"><img src=\"icons/ViewMap.png\" alt=\"Map\"></div>\n");
            builder.AddMarkupContent(51, "<span>Map</span>");
            builder.CloseElement();
            builder.AddMarkupContent(52, "\n");

            builder.OpenElement(53, "a");
            builder.AddAttribute(54, "class", "bottom-nav-item");
            builder.AddAttribute(55, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigateIfLoggedIn("/settings")));
            builder.AddAttribute(56, "aria-label", "Settings");
            builder.AddMarkupContent(57, "<div class=\"bottom-nav-icon\"><img src=\"icons/Settings.png\" alt=\"Settings\"></div>\n");
            builder.AddMarkupContent(58, "<span>Settings</span>");
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Runs once per component instance, before the first data-bound render completes.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await LoadExportedDatabases();
        }

        private async Task LoadExportedDatabases()
        {
            isLoading = true;
            // Forces a render so "Loading..." appears while the service call is still pending.
            StateHasChanged();

            // A null result is tolerated, because the render treats null the same as an empty
            // list.
            exportedDbs = await ExportSvc.GetExportedDatabasesAsync();

            isLoading = false;
            // Triggers a second render that swaps the loading text for the empty state or the
            // cards.
            StateHasChanged();
        }

        private void ViewDb(string filePath)
        {
            // Escapes the path so separators and spaces survive as one query value. For example,
            // "a b/c.db" becomes "a%20b%2Fc.db".
            string encodedPath = Uri.EscapeDataString(filePath);
            // The task is discarded, so ViewDb returns at once, and any alert or navigation
            // finishes later.
            _ = NavigateIfReady($"/view_obs?FilePath={encodedPath}");
        } 

        private async Task ToggleFab()
        {
            // The clear happens before the guard runs, so it takes effect even when navigation is
            // then refused.
            await DatabaseEx.clearExternalDatabase();
                
            // The relative URL is resolved against the app's base URI by NavigationManager.
            await NavigateIfReady("initial_details");
        }
        /// <summary>
        /// This injection, not NavManager, is the one both guards use to navigate.
        /// </summary>
        [Inject] private NavigationManager NavigationManager { get; set; } = default!;

        [Inject] private UserSessionService UserSession { get; set; } = default!;

        /// <summary>
        /// Checks are ordered: login first, then download, so a logged-out user sees only the login
        /// alert. Each failure returns without navigating.
        /// </summary>
        private async Task NavigateIfReady(string url)
        {
            if (!UserSession.IsUserLoggedIn())
            {
                // DisplayAlert touches MAUI UI, so it is marshalled to the main thread. The await
                // lasts until the user taps OK.
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    await Application.Current.MainPage.DisplayAlert(
                      "Login Required!",
                        "Please login first to continue.",
                        "OK");
                });
                return;
            }

            // Reached only after login succeeds. It blocks pages that depend on data pulled from
            // the server.
            if (!UserSession.IsDownloadFromServer())
            {
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    await Application.Current.MainPage.DisplayAlert(
                        "Download Data From Server!",
                        "Please download data from server first. Go to Settings → Download Data From Server.",
                        "OK");
                });
                return;
            }

            // Client-side navigation with forceLoad false, and replace false so a new history
            // entry is pushed.
            NavigationManager.NavigateTo(url, forceLoad:false, replace:false);
        }

        /// <summary>
        /// Same login check and alert as NavigateIfReady, but with no download requirement.
        /// </summary>
        private async Task NavigateIfLoggedIn(string url)
        {
            if (!UserSession.IsUserLoggedIn())
            {
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    await Application.Current.MainPage.DisplayAlert(
                        "Login Required!",
                        "Please login first to continue.",
                        "OK");
                });
                return;
            }
                NavigationManager.NavigateTo(url, forceLoad:false, replace:false);
        }
    }
}
