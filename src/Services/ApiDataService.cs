/*
 * Downloads the road list from the server and replaces the locally stored copy with it.
 * FetchAndSaveApiDataAsync reports the outcome as a bool: true only after a success status, a
 * reply whose Success field is "1", and both local writes. Every failure, including thrown
 * exceptions, is logged and returns false.
 */
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using TorlaDor.Data;

namespace TorlaDor.Services;

public class ApiDataService
{
    private readonly HttpClient _httpClient;
    private readonly InternalDatabaseService _databaseIn;
    /// <summary>
    /// A relative path, resolved against the HttpClient's BaseAddress; without one, GetAsync throws
    /// and the method returns false.
    /// </summary>
    private const string API_URL = "api/Service/GetRoads";

    public ApiDataService(HttpClient httpClient, InternalDatabaseService databaseIn)
    {
        _httpClient = httpClient;
        _databaseIn = databaseIn;
    }

    public async Task<bool> FetchAndSaveApiDataAsync()
    {
        try
        {
            var response = await _httpClient.GetAsync(API_URL);

            if (response.IsSuccessStatusCode)
            {
                var jsonResponse = await response.Content.ReadFromJsonAsync<ApiDataResponse>();

                // Success is compared as a string, so only the text "1" counts; a null body or any
                // other value logs the message and stores nothing.
                if (jsonResponse == null || jsonResponse.Success != "1")
                {
                    Console.WriteLine("Error: " + (jsonResponse?.Message?.ToString() ?? "Unknown error"));
                    return false;
                }

                // Existing rows are cleared only after a valid response is confirmed and its rows are
                // built, so a reply without a result list leaves the stored rows as they are.
                var apiDataList = new List<ApiData>();
                foreach (var item in jsonResponse.Result)
                {
                    apiDataList.Add(new ApiData
                    {
                        ApiId = item.Id,
                        RoadCode = item.RoadCode,
                        RoadName = item.RoadName,
                        ProvinceCode = item.ProvinceCode,
                        ProvinceName = item.ProvinceName,
                    });
                }

                await _databaseIn.DeleteAllApiDataAsync();
                await _databaseIn.SaveApiDataAsync(apiDataList);
                return true;
            }

            Console.WriteLine("No response from the server");
            return false;
        }
        catch (Exception ex)
        {
            Console.WriteLine("Error fetching api data: " + ex.Message);
            return false;
        }
    }
}
