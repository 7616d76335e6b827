using System.Net.Http.Json;
using System.Text.Json;

namespace TorlaDor.Services;

public class UploadService
{
    private readonly HttpClient _httpClient;
    private const string API_URL = "api/Service/UploadFile";

    public UploadService(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    /// <summary>
    /// Posts the file as the multipart field "file". Returns whether the server answered Success "1",
    /// with its message, or false with the reason the call failed.
    /// </summary>
    public async Task<(bool, string)> UploadFileAsync(string filePath)
    {
        try
        {
            using var stream = File.OpenRead(filePath);
            using var content = new MultipartFormDataContent
            {
                { new StreamContent(stream), "file", Path.GetFileName(filePath) },
            };

            var response = await _httpClient.PostAsync(API_URL, content);
            var reply = await response.Content.ReadFromJsonAsync<JsonElement>();
            return (reply.GetProperty("success").GetString() == "1", reply.GetProperty("message").GetString() ?? string.Empty);
        }
        catch (Exception ex)
        {
            Console.WriteLine("Error uploading file: " + ex.Message);
            return (false, "Could not upload the file: " + ex.Message);
        }
    }
}
