/*
 * Maps the roads reply's JSON onto classes: an envelope whose success and message are strings, and
 * road items read from snake_case and short keys.
 */
using System.Text.Json.Serialization;

namespace TorlaDor.Services;

/// <summary>The server's reply to GetRoads: the envelope, and one item per road.</summary>
public class ApiDataResponse
{
    [JsonPropertyName("success")]
    public string Success { get; set; }

    [JsonPropertyName("message")]
    public string Message { get; set; }

    /// <summary>
    /// The initializer means a reply without a result key gives an empty list instead of null.
    /// </summary>
    [JsonPropertyName("result")]
    public List<ApiDataItem> Result { get; set; } = new();
}

public class ApiDataItem
{
    [JsonPropertyName("id")]
    public string Id { get; set; }

    [JsonPropertyName("road_code")]
    public string RoadCode { get; set; }

    [JsonPropertyName("road_name")]
    public string RoadName { get; set; }

    [JsonPropertyName("pcode")]
    public string ProvinceCode { get; set; }

    [JsonPropertyName("pname")]
    public string ProvinceName { get; set; }
}
