// Stand-in for the roads server (not reachable here): the calls the app makes (api/Service/...) on loopback,
// each reply computed from the request and data.json (provinces with their roads and positions,
// observation categories with their items, users). Uploads are stored under --UploadDir (see README).
using System.Globalization;
using System.Text.Json;

RoadsApi.Create(args).Run();

public static class RoadsApi
{
    private const double NearbyKm = 5;

    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        var app = builder.Build();
        var data = JsonSerializer.Deserialize<Data>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")), JsonSerializerOptions.Web)!;
        var uploadDir = app.Configuration["UploadDir"] ?? Path.Combine(Path.GetTempPath(), "roads-api-uploads");
        var api = app.MapGroup("/api/Service");

        api.MapGet("GetRoads", () => new
        {
            success = "1",
            message = "Roads fetched",
            result = data.Provinces.SelectMany(p => p.Roads.Select(r => new { id = r.Id, road_code = r.Code, road_name = r.Name, pcode = p.Code, pname = p.Name })),
        });

        api.MapPost("GetNearbyRoads", (HttpRequest request) =>
        {
            var form = request.Form;
            if (!double.TryParse(form["lat"], CultureInfo.InvariantCulture, out var lat) || !double.TryParse(form["lon"], CultureInfo.InvariantCulture, out var lon))
                return Results.BadRequest("lat and lon are required numbers");

            return Results.Ok(data.Provinces
                .SelectMany(p => p.Roads.Select(r => (p, r, km: DistanceKm(lat, lon, r.Lat, r.Lon))))
                .Where(x => x.km <= NearbyKm)
                .OrderBy(x => x.km)
                .Select(x => new { roadCode = x.r.Code, roadName = x.r.Name, provinceCode = x.p.Code, provinceName = x.p.Name }));
        }).DisableAntiforgery();

        api.MapGet("GetConstructionTypes", () => new
        {
            success = "1",
            message = "Construction types fetched",
            result = data.Categories.SelectMany(c => c.Items.Select(i => new { id = $"{c.Name}/{i}", type = i, observation_category = c.Name })),
        });

        api.MapPost("ValidateUser", (HttpRequest request) =>
        {
            var form = request.Form;
            var user = data.Users.FirstOrDefault(u =>
                string.Equals(u.Email, form["email"], StringComparison.OrdinalIgnoreCase) && u.Password == form["password"]);
            return user == null
                ? (object)new { success = "0", message = "Invalid email or password." }
                : new { success = "1", message = "Login successful.", user_type = user.UserType, app_version = "1.0", organization = user.Organization };
        }).DisableAntiforgery();

        api.MapPost("UploadFile", async (HttpRequest request) =>
        {
            var file = request.HasFormContentType ? (await request.ReadFormAsync()).Files["file"] : null;
            if (file == null || file.Length == 0)
                return new { success = "0", message = "No file, or an empty file, was sent." };

            Directory.CreateDirectory(uploadDir);
            var path = Path.Combine(uploadDir, Path.GetFileName(file.FileName));
            await using (var stored = File.Create(path))
                await file.CopyToAsync(stored);
            return new { success = "1", message = $"{Path.GetFileName(path)} received, {new FileInfo(path).Length} bytes" };
        }).DisableAntiforgery();

        return app;
    }

    /// <summary>Great-circle distance (haversine) on a 6371 km sphere.</summary>
    private static double DistanceKm(double lat1, double lon1, double lat2, double lon2)
    {
        double Rad(double degrees) => degrees * Math.PI / 180;
        var a = Math.Pow(Math.Sin(Rad(lat2 - lat1) / 2), 2)
            + Math.Cos(Rad(lat1)) * Math.Cos(Rad(lat2)) * Math.Pow(Math.Sin(Rad(lon2 - lon1) / 2), 2);
        return 2 * 6371 * Math.Asin(Math.Sqrt(a));
    }

    private record Data(List<Province> Provinces, List<Category> Categories, List<User> Users);

    private record Province(string Code, string Name, List<Road> Roads);

    private record Road(string Id, string Code, string Name, double Lat, double Lon);

    private record Category(string Name, List<string> Items);

    private record User(string Email, string Password, string UserType, string Organization);
}
