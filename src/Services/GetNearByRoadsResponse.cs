namespace TorlaDor.Services;

/// <summary>One road of the server's GetNearbyRoads reply, matched by name case-insensitively.</summary>
public class GetNearByRoadsResponse
{
    public string RoadCode { get; set; }

    public string RoadName { get; set; }

    public string ProvinceCode { get; set; }

    public string ProvinceName { get; set; }
}
