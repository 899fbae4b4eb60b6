/*
 * Holds the token response of the password and refresh flows, mapped from JSON by Json.NET:
 * tokens, expiry and the signed-in user's details.
 */
namespace CaldaRel.SSO
{
    using Newtonsoft.Json;
    using System;

    public class AuthenticationResult
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }

        [JsonProperty("id_token")]
        public string IdToken { get; set; }

        /// <summary>
        /// Write-only hook for expires_in that turns seconds into an absolute time when the JSON is
        /// read, so 3600 gives one hour after deserialization. ExpiresOn stays null if the field is
        /// absent.
        /// </summary>
        [JsonProperty("expires_in")]
        public long ExpirationConverter { set { this.ExpiresOn = DateTimeOffset.UtcNow.AddSeconds(value); } }

        [JsonIgnore]
        public DateTimeOffset? ExpiresOn { get; set; }

        [JsonProperty("user")]
        public UserInfo User { get; set; }

        public class UserInfo
        {
            [JsonProperty("id")]
            public string Id { get; set; }

            [JsonProperty("email")]
            public string Email { get; set; }

            [JsonProperty("firstname")]
            public string FirstName { get; set; }

            [JsonProperty("lastname")]
            public string LastName { get; set; }

            [JsonProperty("username")]
            public string Username { get; set; }
        }
    }
}
