/*
 * Keeps refresh tokens and the user name in static properties and persists them across sessions in
 * one application registry value. Store serializes three properties to JSON, encrypts it with
 * Windows DPAPI for the current user plus a fixed entropy string, and writes it as Base64; Load
 * reverses each step. Both log failures instead of throwing, so callers get no signal that saving
 * or restoring failed.
 */
namespace CaldaRel.SSO
{
    /// <summary>
    /// Handles object to store and load session.
    /// </summary>
    public static class TokenCache
    {
        /// <summary>
        /// Name of key to use in applications registry.
        /// </summary>
        private const string PropertyName = "TokenCache";

        /// <summary>
        /// Additional password.
        /// </summary>
        private const string entropy = "<ENTROPY_PLACEHOLDER>";

        /// <summary>
        /// Held in memory only; Store and Load do not write or read this value.
        /// </summary>
        public static string LiveAccesToken { get; set; }

        public static string SSORefreshToken { get; set; }

        public static string MERefreshToken { get; set; }

        public static string Username { get; set; }

        public static void Store()
        {
            try
            {
                // The short names sso, me and user are the JSON keys Load reads back, so renaming
                // one breaks restoring previously stored data.
                var tokenCache = new
                                     {
                                         sso = SSORefreshToken,
                                         me = MERefreshToken,
                                         user = Username
                                     };

                var serialized = Newtonsoft.Json.JsonConvert.SerializeObject(tokenCache);

                var data = System.Security.Cryptography.ProtectedData.Protect(
                    System.Text.Encoding.UTF8.GetBytes(serialized),
                    System.Text.Encoding.UTF8.GetBytes(entropy),
                    System.Security.Cryptography.DataProtectionScope.CurrentUser);

                RegistryHelper.TrySetApplicationRegValue(PropertyName, System.Convert.ToBase64String(data));
            }
            catch (System.Exception ex)
            {
                Logger.Error(string.Format("Error while storing token cache: {0}", ex.ToString()));
            }
        }

        public static void Load()
        {
            try
            {
                // When the lookup returns null, nothing is restored and the properties keep their
                // current values.
                var resultRegistry = RegistryHelper.GetApplicationRegValue(PropertyName);

                if (resultRegistry != null)
                {
                    var decodedData = System.Convert.FromBase64String(resultRegistry);
                    // Decryption works only for the same Windows user and the same entropy used in
                    // Store; otherwise it throws and the catch below logs it.
                    var unprotectedData = System.Security.Cryptography.ProtectedData.Unprotect(
                        decodedData,
                        System.Text.Encoding.UTF8.GetBytes(entropy),
                        System.Security.Cryptography.DataProtectionScope.CurrentUser);

                    dynamic identity = Newtonsoft.Json.JsonConvert.DeserializeObject(System.Text.Encoding.UTF8.GetString(unprotectedData));

                    SSORefreshToken = identity.sso;
                    MERefreshToken = identity.me;
                    Username = identity.user;
                }
            }
            catch (System.Exception ex)
            {
                Logger.Error(string.Format("Error while loading token cache: {0}", ex.ToString()));
            }
        }
    }
}
