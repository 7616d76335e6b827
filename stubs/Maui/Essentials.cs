// Stand-in for .NET MAUI Essentials on this machine: only the members the app calls. The main thread is
// the Blazor renderer's dispatcher of the current session; preferences persist to a file under
// FileSystem.AppDataDirectory; the GPS fix and the camera's photo come from settings (see README).
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Maui.Storage;

namespace Microsoft.Maui.ApplicationModel
{
    public static class MainThread
    {
        public static Task InvokeOnMainThreadAsync(Action action) => Dispatcher.InvokeAsync(action);

        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask) => Dispatcher.InvokeAsync(funcTask);

        private static Microsoft.AspNetCore.Components.Dispatcher Dispatcher => WebViewSession.Current?.Dispatcher
            ?? throw new InvalidOperationException("No BlazorWebView session: there is no main thread.");
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
    }

    public class PermissionException : UnauthorizedAccessException
    {
    }
}

namespace Microsoft.Maui.Devices.Sensors
{
    public enum GeolocationAccuracy
    {
        Default,
        Medium,
        Best,
    }

    public class GeolocationRequest
    {
        public GeolocationAccuracy DesiredAccuracy { get; set; }

        public TimeSpan Timeout { get; set; }
    }

    public class Location
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public double? Altitude { get; set; }

        public double? Accuracy { get; set; }
    }

    public interface IGeolocation
    {
        Task<Location?> GetLocationAsync(GeolocationRequest request);
    }

    public static class Geolocation
    {
        public static IGeolocation Default { get; } = new SettingGeolocation();

        public static Task<Location?> GetLocationAsync(GeolocationRequest request) => Default.GetLocationAsync(request);

        /// <summary>The fix is the setting GEOLOCATION, "lat,lon,alt,acc"; without it there is none.</summary>
        private sealed class SettingGeolocation : IGeolocation
        {
            /// <summary>
            /// The request's accuracy and timeout are ignored and the result comes back at once,
            /// while MAUI's Geolocation uses them to shape and bound the device's fix.
            /// </summary>
            public Task<Location?> GetLocationAsync(GeolocationRequest request)
            {
                var setting = Environment.GetEnvironmentVariable("GEOLOCATION");
                if (string.IsNullOrWhiteSpace(setting))
                    return Task.FromResult<Location?>(null);

                var v = setting.Split(',').Select(p => double.Parse(p, CultureInfo.InvariantCulture)).ToArray();
                return Task.FromResult<Location?>(new Location { Latitude = v[0], Longitude = v[1], Altitude = v[2], Accuracy = v[3] });
            }
        }
    }
}

namespace Microsoft.Maui.Media
{
    public class MediaPickerOptions
    {
        public string? Title { get; set; }
    }

    public interface IMediaPicker
    {
        bool IsCaptureSupported { get; }

        Task<FileResult?> CapturePhotoAsync(MediaPickerOptions? options = null);
    }

    public static class MediaPicker
    {
        public static IMediaPicker Default { get; } = new SettingCamera();

        /// <summary>The camera "captures" the image file that the setting CAMERA_PHOTO names.</summary>
        private sealed class SettingCamera : IMediaPicker
        {
            private static string? Photo => Environment.GetEnvironmentVariable("CAMERA_PHOTO");

            public bool IsCaptureSupported => !string.IsNullOrEmpty(Photo);

            /// <summary>
            /// The options are ignored, no camera opens and the path is returned without checking
            /// that the file exists, while MAUI's picker returns the photo the user takes.
            /// </summary>
            public Task<FileResult?> CapturePhotoAsync(MediaPickerOptions? options = null)
                => Task.FromResult(IsCaptureSupported ? new FileResult(Photo!) : null);
        }
    }
}

namespace Microsoft.Maui.Storage
{
    public class FileResult
    {
        private readonly string _fullPath;

        public FileResult(string fullPath) => _fullPath = fullPath;

        public string FileName => Path.GetFileName(_fullPath);

        public string? ContentType => new FileExtensionContentTypeProvider().TryGetContentType(_fullPath, out var type) ? type : null;

        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(_fullPath));
    }

    public static class FileSystem
    {
        /// <summary>The setting APP_DATA_DIR, else a folder named after the app under the user's local data.</summary>
        public static string AppDataDirectory
        {
            get
            {
                var setting = Environment.GetEnvironmentVariable("APP_DATA_DIR");
                var folder = string.IsNullOrEmpty(setting)
                    ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Assembly.GetEntryAssembly()?.GetName().Name ?? "app")
                    : setting;
                return Directory.CreateDirectory(folder).FullName;
            }
        }
    }

    public static class Preferences
    {
        private static readonly object Gate = new();

        private static string StorePath => Path.Combine(FileSystem.AppDataDirectory, "preferences.json");

        public static T Get<T>(string key, T defaultValue)
        {
            lock (Gate)
                return Load().TryGetValue(key, out var value) ? value.Deserialize<T>()! : defaultValue;
        }

        public static void Set<T>(string key, T value)
        {
            lock (Gate)
            {
                var all = Load();
                all[key] = JsonSerializer.SerializeToElement(value);
                File.WriteAllText(StorePath, JsonSerializer.Serialize(all));
            }
        }

        private static Dictionary<string, JsonElement> Load()
            => File.Exists(StorePath) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(StorePath))! : new();
    }
}
