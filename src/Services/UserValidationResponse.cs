/*
 * Receives a JSON user-validation reply through System.Text.Json, mapping snake_case keys such as
 * user_type onto properties.
 */
using System.Text.Json.Serialization;

namespace TorlaDor.Services
{
    public class UserValidationResponse
    {
        /// <summary>
        /// Success is a string, so the JSON must carry it as text, because a JSON boolean fails to
        /// deserialize here.
        /// </summary>
        [JsonPropertyName("success")]
        public string Success { get; set; }

        [JsonPropertyName("message")]
        public string Message { get; set; }

        [JsonPropertyName("user_type")]
        public string UserType { get; set; }
        
        [JsonPropertyName("app_version")]
        public string AppVersion { get; set; }

        [JsonPropertyName("organization")]
        public string Organization { get; set; }
    }
}
