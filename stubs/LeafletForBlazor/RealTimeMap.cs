// Stand-in for the LeafletForBlazor map component (its package is not served here): only the members the
// app calls. A plain renderer, no tiles: a box of the given height, each added point drawn at its
// Web Mercator position around the map's centre in the pattern of the first Appearance rule that matches
// it, and zoom buttons that change zoomLevel and raise OnZoomLevelEndChange (see README).
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace LeafletForBlazor;

public class RealTimeMap : ComponentBase
{
    public RealTimeMap() => Geometric = new GeometricLayers(this);

    [Parameter] public string height { get; set; } = "400px";

    [Parameter] public LoadParameters Parameters { get; set; } = new();

    [Parameter] public EventCallback<MapZoomEventArgs> OnZoomLevelEndChange { get; set; }

    [Parameter] public EventCallback<MapEventArgs> OnAfterMapLoaded { get; set; }

    public GeometricLayers Geometric { get; }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
            await OnAfterMapLoaded.InvokeAsync(new MapEventArgs());
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "rtm-map");
        builder.AddAttribute(2, "style", $"position:relative; overflow:hidden; height:{height}; background:#eef3e8;");
        var centre = Project(Parameters.location.latitude, Parameters.location.longitude);
        foreach (var point in Geometric.Points.All)
        {
            var p = Project(point.latitude, point.longitude);
            var s = Geometric.Points.PatternOf(point);
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "rtm-point");
            builder.AddAttribute(5, "style", string.Create(CultureInfo.InvariantCulture,
                $"position:absolute; box-sizing:border-box; border-radius:50%; left:calc(50% + {p.x - centre.x - s.radius}px); top:calc(50% + {p.y - centre.y - s.radius}px); width:{2 * s.radius}px; height:{2 * s.radius}px; border:{s.weight}px solid {s.color}; opacity:{s.opacity}; background:color-mix(in srgb, {s.fillColor} {100 * s.fillOpacity}%, transparent);"));
            builder.CloseElement();
        }
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "style", "position:absolute; bottom:8px; left:8px; display:flex; flex-direction:column; gap:4px;");
        builder.OpenElement(8, "button");
        builder.AddAttribute(9, "class", "rtm-zoom-in");
        builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ZoomBy(1)));
        builder.AddContent(11, "+");
        builder.CloseElement();
        builder.OpenElement(12, "button");
        builder.AddAttribute(13, "class", "rtm-zoom-out");
        builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ZoomBy(-1)));
        builder.AddContent(15, "−");
        builder.CloseElement();
        builder.OpenElement(16, "span");
        builder.AddAttribute(17, "class", "rtm-zoom-level");
        builder.AddContent(18, Parameters.zoomLevel);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private async Task ZoomBy(int step)
    {
        var maxZoom = Parameters.basemap?.basemapLayers.Select(l => l.maxZoom).DefaultIfEmpty(19).Max() ?? 19;
        Parameters.zoomLevel = Math.Clamp(Parameters.zoomLevel + step, 1, maxZoom);
        await OnZoomLevelEndChange.InvokeAsync(new MapZoomEventArgs { zoomLevel = Parameters.zoomLevel });
        StateHasChanged();
    }

    /// <summary>Web Mercator pixels at the current zoom (256 px tiles).</summary>
    private (double x, double y) Project(double latitude, double longitude)
    {
        var size = 256 * Math.Pow(2, Parameters.zoomLevel);
        var sin = Math.Sin(latitude * Math.PI / 180);
        return ((longitude + 180) / 360 * size, (0.5 - Math.Log((1 + sin) / (1 - sin)) / (4 * Math.PI)) * size);
    }

    internal Task Refresh() => InvokeAsync(StateHasChanged);

    public class LoadParameters
    {
        public Location location { get; set; } = new();

        public int zoomLevel { get; set; } = 10;

        public Basemap? basemap { get; set; }

        public MapScale? mapScale { get; set; }
    }

    public class Location
    {
        public double latitude { get; set; }

        public double longitude { get; set; }
    }

    public class Basemap
    {
        public List<BasemapLayer> basemapLayers { get; set; } = new();
    }

    public class BasemapLayer
    {
        /// <summary>
        /// This stub never reads the url, so no tiles are drawn, unlike Leaflet, which loads a tile
        /// layer from its url.
        /// </summary>
        public string? url { get; set; }

        public int maxZoom { get; set; }

        public string? title { get; set; }
    }

    public class MapScale
    {
        public bool has { get; set; }

        public bool meters { get; set; }
    }

    public class StreamPoint
    {
        public Guid guid { get; set; }

        public double latitude { get; set; }

        public double longitude { get; set; }

        public string? type { get; set; }
    }

    public class PointSymbol
    {
        public double radius { get; set; } = 5;

        public string color { get; set; } = "blue";

        public double opacity { get; set; } = 1;

        public string fillColor { get; set; } = "blue";

        public double fillOpacity { get; set; } = 0.5;

        public double weight { get; set; } = 1;
    }

    public class PointsAppearance
    {
        public PointSymbol pattern { get; set; } = new();
    }

    public class StreamPointsAppearanceArgs
    {
        public List<PointsAppearance> pointsAppearance { get; set; } = new();
    }

    public class MapEventArgs
    {
    }

    public interface IMapZoomEventArgs
    {
        int zoomLevel { get; }
    }

    public class MapZoomEventArgs : IMapZoomEventArgs
    {
        public int zoomLevel { get; set; }
    }

    public class GeometricLayers
    {
        internal GeometricLayers(RealTimeMap map) => Points = new PointsLayer(map);

        public PointsLayer Points { get; }
    }

    public class PointsLayer
    {
        private readonly RealTimeMap _map;
        private readonly List<StreamPoint> _points = new();
        private readonly List<(Func<StreamPoint, bool> filter, PointsAppearance appearance)> _rules = new();

        internal PointsLayer(RealTimeMap map) => _map = map;

        internal IReadOnlyList<StreamPoint> All => _points;

        public Task add(params StreamPoint[] points)
        {
            _points.AddRange(points);
            return _map.Refresh();
        }

        /// <summary>
        /// A new rule for the points that match the filter; unless <paramref name="keepOtherRules"/>,
        /// it replaces the rules before it.
        /// </summary>
        public PointsAppearance Appearance(Func<StreamPoint, bool> filter, bool keepOtherRules)
        {
            if (!keepOtherRules)
                _rules.Clear();
            var appearance = new PointsAppearance();
            _rules.Add((filter, appearance));
            return appearance;
        }

        internal PointSymbol PatternOf(StreamPoint point)
            => _rules.FirstOrDefault(r => r.filter(point)).appearance?.pattern ?? new PointSymbol();
    }
}
