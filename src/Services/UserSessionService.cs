using System.Net.Http.Json;

namespace TorlaDor.Services;

/// <summary>
/// The logged-in user is the email kept in Preferences after the server accepted it; it stays until
/// the app's data is removed.
/// </summary>
public class UserSessionService
{
    private readonly HttpClient _httpClient;
    private const string API_URL = "api/Service/ValidateUser";
    private const string EmailKey = "user_email";

    public UserSessionService(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    public bool IsUserLoggedIn() => !string.IsNullOrEmpty(GetEmail());

    public string GetEmail() => Preferences.Get(EmailKey, string.Empty);

    /// <summary>Settings stores the int 1 under "download_from_server" once both downloads succeed.</summary>
    public bool IsDownloadFromServer() => Preferences.Get("download_from_server", 0) == 1;

    /// <summary>
    /// Checks the pair with the server; only its Success "1" keeps the email. Returns null when the
    /// server cannot be reached or its reply cannot be read.
    /// </summary>
    public async Task<UserValidationResponse?> LoginAsync(string email, string password)
    {
        try
        {
            var formData = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["email"] = email,
                ["password"] = password,
            });

            var response = await _httpClient.PostAsync(API_URL, formData);
            var result = await response.Content.ReadFromJsonAsync<UserValidationResponse>();

            if (result?.Success == "1")
                Preferences.Set(EmailKey, email);

            return result;
        }
        catch (Exception ex)
        {
            Console.WriteLine("Error validating user: " + ex.Message);
            return null;
        }
    }
}
