/*
 * Shows a full-height map and, once the map reports it has loaded, plots each stored observation
 * coordinate as a point tagged "My Observations". The component renders the map with fixed start
 * parameters and captures a reference to it. The map-loaded callback then applies the point style
 * and adds the points. Zoom-end events switch between a larger and a smaller point symbol
 * depending on the zoom level.
 */
using LeafletForBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using TorlaDor.Services;

namespace TorlaDor.Components.Pages;

[Route("/leafletmap")]
public class LeafletMap : ComponentBase
{
    [Inject] private ExportService exportService { get; set; } = default!;
    [Inject] private Microsoft.JSInterop.IJSRuntime JS { get; set; } = default!;
    /// <summary>
    /// Start view: the map is centred on these coordinates at zoom 10, with one tile layer (up to
    /// zoom 19) and a metric scale bar.
    /// </summary>
    RealTimeMap.LoadParameters parameters = new RealTimeMap.LoadParameters()
        {
            location = new RealTimeMap.Location
            {
                latitude = 27.35,
                longitude = 84.35
            },
            zoomLevel = 10,
            basemap = new RealTimeMap.Basemap
            {
                basemapLayers = new List<RealTimeMap.BasemapLayer>
                {
                    new RealTimeMap.BasemapLayer
                    {
                        url = "https://{s}.tile.openstreetmap.org/{z}/{x}/{y}.png",
                        maxZoom = 19,
                        title = "OpenStreetMap"
                    }
                }
            },
            mapScale = new RealTimeMap.MapScale
            {
                has = true,
                meters = true
            }
        };

    /// <summary>
    /// Assigned by the reference capture during rendering. It is only used from map callbacks,
    /// which fire after the map exists.
    /// </summary>
    RealTimeMap myMap;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RealTimeMap>(0);
        // The map fills the viewport height minus 65 pixels.
        builder.AddComponentParameter(1, "height", "calc(100vh - 65px)");
        builder.AddComponentParameter(2, "Parameters", parameters);
        builder.AddComponentParameter(3, "OnZoomLevelEndChange",
            EventCallback.Factory.Create<RealTimeMap.MapZoomEventArgs>(this, e => zoomLevelChange(e)));
        builder.AddComponentParameter(4, "OnAfterMapLoaded",
            EventCallback.Factory.Create<RealTimeMap.MapEventArgs>(this, HandleMapLoaded));
        builder.AddComponentReferenceCapture(5, value => myMap = (RealTimeMap)value);
        builder.CloseComponent();
    }

    /// <summary>
    /// The style is registered before any point is added. A coordinate with either latitude or
    /// longitude equal to 0 is skipped. Each point gets a new GUID, and its type tag is what the
    /// appearance filters select on.
    /// </summary>
    async Task HandleMapLoaded(RealTimeMap.MapEventArgs args)
    {
        myMap.Parameters.zoomLevel = 19;
        defaultAppearance();
        var observations = await exportService.GetAllObservationCoordinatesAsync();

        foreach (var obs in observations)
        {
            if (obs.latitude == 0 || obs.longitude == 0)
                continue;

            var point = new RealTimeMap.StreamPoint()
            {
                guid = Guid.NewGuid(),
                latitude = obs.latitude,
                longitude = obs.longitude,
                type = "My Observations"
            };
            await myMap.Geometric.Points.add(point);
        }
    }

    /// <summary>
    /// Radius 4 is used when zoomed in. awayAppearance is the same symbol with radius 2.
    /// </summary>
    void defaultAppearance()
    {
        myMap.Geometric.Points.Appearance(item => item.type == "My Observations", false)
            .pattern = new RealTimeMap.PointSymbol()
            {
                radius = 4,
                color = "Red",
                opacity = 1,
                fillColor = "yellow",
                fillOpacity = 1,
                weight = 1
            };
    }

    void awayAppearance()
    {
        myMap.Geometric.Points.Appearance(item => item.type == "My Observations", false)
            .pattern = new RealTimeMap.PointSymbol()
            {
                radius = 2,
                color = "Red",
                opacity = 1,
                fillColor = "yellow",
                fillOpacity = 1,
                weight = 1
            };
    }

    void onStreamPointAppearanceChange(RealTimeMap.StreamPointsAppearanceArgs args)
    {
        var pointsAppearance = args.pointsAppearance;
    }
    /// <summary>
    /// The threshold is 16: zoom 15 gives radius 2, and zoom 16 or above gives radius 4.
    /// </summary>
    void zoomLevelChange(RealTimeMap.IMapZoomEventArgs args)
    {
        if (args.zoomLevel < 16)
        {
            awayAppearance();
        }
        else
        {
            defaultAppearance();
        }
    }
}
