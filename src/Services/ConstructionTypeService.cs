/*
 * Refreshes the local observation categories and their items from the server.
 * FetchAndSaveConstructionTypeAsync reads the reply through the shared HttpClient and maps each
 * item to a ConstructionType row. It then hands the rows to InternalDatabaseService, which drops
 * the old rows before storing the new ones.
 */
using System.Net.Http.Json;
using System.Text.Json.Serialization;
using TorlaDor.Data;

namespace TorlaDor.Services;

/// <summary>
/// Downloads the observation categories with their items and replaces the locally stored copy.
/// </summary>
public class ConstructionTypeService
{
    private readonly HttpClient _httpClient;
    private readonly InternalDatabaseService _databaseIn;
    /// <summary>
    /// No leading slash, so it resolves under the HttpClient's base address.
    /// </summary>
    private const string API_URL = "api/Service/GetConstructionTypes";

    public ConstructionTypeService(HttpClient httpClient, InternalDatabaseService databaseIn)
    {
        _httpClient = httpClient;
        _databaseIn = databaseIn;
    }

    /// <summary>As for roads: only a Success "1" reply replaces the stored rows; any failure is false.</summary>
    public async Task<bool> FetchAndSaveConstructionTypeAsync()
    {
        try
        {
            var jsonResponse = await _httpClient.GetFromJsonAsync<ConstructionTypeResponse>(API_URL);
            // A non-success status or unreadable JSON makes GetFromJsonAsync throw, and the catch
            // returns false, as it does here; either way the stored rows stay as they were.
            if (jsonResponse == null || jsonResponse.Success != "1")
            {
                Console.WriteLine("Error: " + (jsonResponse?.Message ?? "Unknown error"));
                return false;
            }

            // One row per item, duplicates kept; the category lists later collapse them with
            // Distinct. A null result throws here and is caught as false.
            var types = jsonResponse.Result
                .Select(item => new ConstructionType { Type = item.Type, ObservationCategory = item.ObservationCategory })
                .ToList();
            // Deleting only after the reply has been checked and mapped means a failed download
            // never empties the table.
            await _databaseIn.DeleteAllConstructionTypesAsync();
            await _databaseIn.SaveConstructionTypesAsync(types);
            return true;
        }
        catch (Exception ex)
        {
            Console.WriteLine("Error fetching construction types: " + ex.Message);
            return false;
        }
    }
}

public class ConstructionTypeResponse
{
    [JsonPropertyName("success")]
    public string Success { get; set; }

    [JsonPropertyName("message")]
    public string Message { get; set; }

    [JsonPropertyName("result")]
    public List<ConstructionTypeItem> Result { get; set; } = new();
}

public class ConstructionTypeItem
{
    [JsonPropertyName("type")]
    public string Type { get; set; }

    [JsonPropertyName("observation_category")]
    public string ObservationCategory { get; set; }
}
