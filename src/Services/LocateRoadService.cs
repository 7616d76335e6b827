/*
 * Fetches nearby roads by posting a latitude and longitude as form data to a remote endpoint and
 * parsing the JSON reply into a list; any failure yields null.
 */
using System.Globalization;
using System.Text.Json;

namespace TorlaDor.Services
{
    public class LocateRoadService
    {
        private readonly HttpClient _httpClient;
        /// <summary>
        /// Relative path, resolved against the injected client's BaseAddress.
        /// </summary>
        private const string API_URL = "api/Service/GetNearbyRoads";
        public LocateRoadService(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public async Task<List<GetNearByRoadsResponse>> GetNearByRoads(double lat, double lon)
        {
            try
            {
                // Invariant culture keeps the decimal point, so 52.5 is sent as "52.5" rather than
                // "52,5" under a comma-decimal culture.
                var formData = new FormUrlEncodedContent(new[]
                {
                new KeyValuePair<string, string>("lat", lat.ToString(CultureInfo.InvariantCulture)),
                new KeyValuePair<string, string>("lon", lon.ToString(CultureInfo.InvariantCulture))
            });

                var response = await _httpClient.PostAsync(API_URL, formData);
                var content = await response.Content.ReadAsStringAsync();

                if (response.IsSuccessStatusCode)
                {
                    // Case-insensitive matching lets camelCase JSON keys bind to PascalCase
                    // properties.
                    return JsonSerializer.Deserialize<List<GetNearByRoadsResponse>>(content, new JsonSerializerOptions
                    {
                        PropertyNameCaseInsensitive = true
                    });
                }

                // A non-success status gives null rather than an empty list, so callers must check
                // for null.
                return null;
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so callers see the same null as an HTTP
                // failure.
                Console.WriteLine("Error fetching roads: " + ex.Message);
                return null;
            }
        }
    }
}
