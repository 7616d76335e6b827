// Stand-in for .NET MAUI's app model (MauiApp, MauiAppBuilder, MauiApplication), which needs the MAUI
// workload: only the members the app calls. Running the app hands it to BlazorWebViewHost, which plays
// the platform's part on this machine (see README).
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui.Hosting
{
    public sealed class MauiAppBuilder
    {
        public IServiceCollection Services { get; } = new ServiceCollection();

        public MauiAppBuilder UseMauiApp<TApp>() where TApp : Application
        {
            Services.AddSingleton<Application, TApp>();
            return this;
        }

        public MauiApp Build() => new(Services);
    }

    public sealed class MauiApp
    {
        private readonly Lazy<IServiceProvider> _services;

        internal MauiApp(IServiceCollection descriptors)
        {
            Descriptors = descriptors;
            _services = new(() => descriptors.BuildServiceProvider());
        }

        internal IServiceCollection Descriptors { get; }

        public IServiceProvider Services => _services.Value;

        public static MauiAppBuilder CreateBuilder() => new();
    }
}

namespace Microsoft.Maui
{
    /// <summary>The platform application: the app's entry creates one and runs it.</summary>
    public abstract class MauiApplication
    {
        protected abstract MauiApp CreateMauiApp();

        public void Run(string[] args) => BlazorWebViewHost.Run(CreateMauiApp(), args);
    }
}
