/*
 * Supplies endpoint URLs and client credentials for one of three fixed environments. Current reads
 * a licence-type string from the current user's registry on every access. It returns the beta or
 * qa instance on an exact, case-sensitive match, and production otherwise. The enterprise API URL
 * can be overridden by a second registry value, which is also read on every access. Both registry
 * reads turn any exception, missing key or non-string value into null.
 */
namespace CaldaRel.SSO
{
    using Microsoft.Win32;
    using System;

    public class Configuration : IConfiguration
    {
        private string selvatroApiRoot;
        private string magnetEnterpriseRoot;

        /// <summary>
        /// The API roots end in a slash, so concatenation gives paths such as oauth2/, and relative
        /// paths resolved against this URL keep the oauth2 segment.
        /// </summary>
        public string AuthenticationUrl => $"{this.selvatroApiRoot}oauth2/";

        /// <summary>
        /// A non-null registry value wins even if it is empty; only null falls back to the
        /// environment's root.
        /// </summary>
        public string MagnetEnterpriseApiUrl => ReadMagnetEnterpriseApiUri() ?? this.magnetEnterpriseRoot;

        public string RegisterUserUrl { get; private set; }

        public string ResetPasswordUrl => $"{this.selvatroApiRoot}forgotpassword/";

        public string ClientId { get; private set; }

        public string ClientSecret { get; private set; }

        public string LiveServiceClientId { get; private set; }

        public string ServerSuffix { get; private set; }

        /// <summary>
        /// The object initializers can set the private root fields because they run inside the
        /// class.
        /// </summary>
        private static readonly Configuration Beta = new Configuration
        {
            ServerSuffix = " (beta)",
            selvatroApiRoot = "https://api-beta.auth.example/",
            magnetEnterpriseRoot = "https://mcloud-beta.sync.example/",
            RegisterUserUrl = "https://beta.portal.example/register",
            ClientId = "<beta-client-id>",
            ClientSecret = "<beta-client-secret>",
            LiveServiceClientId = "<beta-live-service-client-id>",
        };

        private static readonly Configuration QA = new Configuration
        {
            ServerSuffix = " (qa)",
            selvatroApiRoot = "https://api-qa.auth.example/",
            magnetEnterpriseRoot = "https://mcloud-qa.sync.example/",
            RegisterUserUrl = "https://qa.portal.example/register",
            ClientId = "<client-id>",
            ClientSecret = "<client-secret>",
            LiveServiceClientId = "<live-service-client-id>",
        };

        private static readonly Configuration Production = new Configuration
        {
            ServerSuffix = string.Empty,
            selvatroApiRoot = "https://api.auth.example/",
            magnetEnterpriseRoot = "https://www.sync.example",
            RegisterUserUrl = "https://www.portal.example/register",
            ClientId = "<client-id>",
            ClientSecret = "<client-secret>",
            LiveServiceClientId = "<live-service-client-id>",
        };

        public static IConfiguration Current
        {
            get
            {
                // A null result, from a missing key or a failed read, falls to the default case,
                // so production is used.
                switch (ReadLicenseType())
                {
                    case "beta":
                        return Beta;
                    case "qa":
                        return QA;
                    default:
                        return Production;
                }
            }
        }

        private static string ReadLicenseType()
        {
            try
            {
                using (var currentUserKey = Registry.CurrentUser)
                using (var softwareKey = currentUserKey?.OpenSubKey("Software", false))
                using (var magnetKey = softwareKey?.OpenSubKey("MAGNET", false))
                {
                    // The as cast returns null for a value stored as a non-string.
                    return magnetKey?.GetValue("licenseType") as string;
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        private static string ReadMagnetEnterpriseApiUri()
        {
            try
            {
                using (var currentUserKey = Registry.CurrentUser)
                using (var softwareKey = currentUserKey?.OpenSubKey("Software", false))
                using (var garvetraVdcKey = softwareKey?.OpenSubKey("Garvetra VDC", false))
                {
                    return garvetraVdcKey?.GetValue("meSyncServerURL") as string;
                }
            }
            catch (Exception)
            {
            }

            return null;
        }
    }
}
