// Stand-in for MAUI's BlazorWebView (its package is not served here): only the members the app calls.
// On the phone the app's Razor components run inside a web view; here BlazorWebViewHost serves the host
// page and its wwwroot on loopback and runs the root components interactively (Blazor Server, no
// prerender) with the services of MauiProgram, so a person uses the app in a browser (see README).
using System.Text.Encodings.Web;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Endpoints;
using Microsoft.AspNetCore.Components.Server.Circuits;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;

namespace Microsoft.AspNetCore.Components.WebView.Maui
{
    public class BlazorWebView : View
    {
        public string? HostPage { get; set; }

        public IList<RootComponent> RootComponents { get; } = new List<RootComponent>();
    }

    public class RootComponent
    {
        public string? Selector { get; set; }

        public Type? ComponentType { get; set; }
    }

    /// <summary>
    /// One browser showing the app: its renderer's dispatcher is the main thread, and its page answers
    /// the dialogs, unless a test answers them in-process through <see cref="Answer"/>. The session of
    /// the code that runs is <see cref="Current"/>.
    /// </summary>
    public sealed class WebViewSession
    {
        private static readonly AsyncLocal<WebViewSession?> CurrentSession = new();

        public static WebViewSession? Current
        {
            get => CurrentSession.Value;
            set => CurrentSession.Value = value;
        }

        public Dispatcher? Dispatcher { get; set; }

        public IJSRuntime? JS { get; set; }

        /// <summary>Gets a dialog's text and buttons, returns the button chosen (null: dismissed).</summary>
        public Func<string, string[], string?>? Answer { get; set; }

        internal async Task<string?> AskAsync(string text, string[] buttons, bool sheet)
        {
            if (Answer != null)
                return Answer(text, buttons);

            var js = JS ?? throw new InvalidOperationException("No browser shows this session.");
            if (sheet)
            {
                var list = string.Join("\n", buttons.Select((b, i) => $"{i + 1}. {b}"));
                var typed = await js.InvokeAsync<string?>("prompt", $"{text}\n\n{list}\n\nType the number of your choice.", "");
                return int.TryParse(typed, out var n) && n >= 1 && n <= buttons.Length ? buttons[n - 1] : null;
            }
            if (buttons.Length == 1)
            {
                await js.InvokeVoidAsync("alert", text);
                return buttons[0];
            }
            return await js.InvokeAsync<bool>("confirm", $"{text}\n\nOK: {buttons[0]}    Cancel: {buttons[1]}") ? buttons[0] : buttons[1];
        }
    }

    /// <summary>Makes the circuit's session current for everything the browser starts.</summary>
    internal sealed class WebViewSessionHandler(WebViewSession session) : CircuitHandler
    {
        public override Func<CircuitInboundActivityContext, Task> CreateInboundActivityHandler(Func<CircuitInboundActivityContext, Task> next)
            => async context =>
            {
                WebViewSession.Current = session;
                await next(context);
            };
    }

    /// <summary>Renders the root component registered for a selector; its dispatcher is the main thread.</summary>
    internal sealed class WebViewRoot : IComponent
    {
        private RenderHandle _renderHandle;

        [Inject] private WebViewSession Session { get; set; } = default!;

        [Parameter] public string? Selector { get; set; }

        public void Attach(RenderHandle renderHandle) => _renderHandle = renderHandle;

        public Task SetParametersAsync(ParameterView parameters)
        {
            parameters.SetParameterProperties(this);
            Session.Dispatcher = _renderHandle.Dispatcher;
            var root = BlazorWebViewHost.WebView!.RootComponents.First(r => r.Selector == Selector).ComponentType!;
            _renderHandle.Render(builder =>
            {
                builder.OpenComponent(0, root);
                builder.CloseComponent();
            });
            return Task.CompletedTask;
        }
    }

    internal static class BlazorWebViewHost
    {
        // A person may leave a dialog open a long while; the browser is blocked meanwhile.
        private static readonly TimeSpan DialogWait = TimeSpan.FromHours(1);

        internal static BlazorWebView? WebView { get; private set; }

        internal static void AddServices(IServiceCollection services)
        {
            services.AddRazorComponents();
            services.AddServerSideBlazor(o => o.JSInteropDefaultCallTimeout = DialogWait)
                .AddHubOptions(o => o.ClientTimeoutInterval = DialogWait);
            services.AddScoped(provider => new WebViewSession { JS = provider.GetRequiredService<IJSRuntime>() });
            services.AddScoped<CircuitHandler, WebViewSessionHandler>();
        }

        /// <summary>Serves the app on the address given by --urls (or ASPNETCORE_URLS) until stopped.</summary>
        internal static void Run(MauiApp mauiApp, string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.WebHost.UseStaticWebAssets();
            foreach (var service in mauiApp.Descriptors)
                builder.Services.Add(service);
            var app = builder.Build();

            WebView = (app.Services.GetRequiredService<Application>().MainPage as ContentPage)?.Content as BlazorWebView
                ?? throw new InvalidOperationException("The app's MainPage holds no BlazorWebView.");

            app.UseStaticFiles();
            app.MapGet("/_framework/blazor.webview.js", StartScriptAsync);
            app.MapGet("/_framework/blazor.server.js", () => Results.Stream(
                typeof(BlazorWebViewHost).Assembly.GetManifestResourceStream("blazor.server.js")!, "text/javascript"));
            app.MapBlazorHub();
            app.MapFallbackToFile(Path.GetRelativePath("wwwroot", WebView.HostPage!));
            app.Run();
        }

        /// <summary>
        /// The host page's script: it puts a server component marker (not prerendered) for each root
        /// component into the element of its selector, then starts Blazor Server.
        /// </summary>
        private static async Task<IResult> StartScriptAsync(HttpContext context, IComponentPrerenderer prerenderer)
        {
            var roots = new List<string[]>();
            foreach (var root in WebView!.RootComponents)
            {
                var parameters = ParameterView.FromDictionary(new Dictionary<string, object?> { [nameof(WebViewRoot.Selector)] = root.Selector });
                var marker = await prerenderer.PrerenderComponentAsync(context, typeof(WebViewRoot), new InteractiveServerRenderMode(prerender: false), parameters);
                var html = new StringWriter();
                await prerenderer.Dispatcher.InvokeAsync(() => marker.WriteTo(html, HtmlEncoder.Default));
                roots.Add([root.Selector!, html.ToString()["<!--".Length..^"-->".Length]]);
            }

            context.Response.Headers.CacheControl = "no-store";
            return Results.Content($$"""
                for (const [selector, marker] of {{JsonSerializer.Serialize(roots)}})
                  document.querySelector(selector).replaceChildren(document.createComment(marker));
                const script = document.createElement('script');
                script.src = '_framework/blazor.server.js';
                script.onload = () => Blazor.start({ configureSignalR: b => b.withServerTimeout({{DialogWait.TotalMilliseconds}}) });
                script.setAttribute('autostart', 'false');
                document.body.appendChild(script);
                """, "text/javascript");
        }
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class BlazorWebViewServiceCollectionExtensions
    {
        public static IServiceCollection AddMauiBlazorWebView(this IServiceCollection services)
        {
            BlazorWebViewHost.AddServices(services);
            return services;
        }
    }
}
