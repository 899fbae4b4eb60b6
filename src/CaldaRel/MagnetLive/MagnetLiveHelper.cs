using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CaldaRel.MagnetLive
{
    public static class MagnetLiveHelper
    {
        /// <summary>
        /// Retrieves the URL for the MagnetLive endpoint, using the base address stored in the local registry.
        /// </summary>
        /// <param name="endPointName">The endpoint path.</param>
        public static string GetEndPointUrl(string endPointName)
        {
            RegistryKey regKey = null;
            if (RegistryHelper.OpenApplicationRegKey(ref regKey, null, false))
            {
                // A LiveUrl value in the registry overrides the default base address.
                var baseUrl = regKey.GetValue("LiveUrl", "https://live.example/").ToString();

                if (baseUrl.EndsWith("/") == false)
                {
                    baseUrl += "/";
                }

                baseUrl += endPointName;
                regKey.Close();

                return baseUrl;
            }

            // Without the application key the default base address is used.
            return "https://live.example/" + endPointName;
        }

        /// <summary>
        /// Determines if export of data to MagnetLive should be available.
        /// </summary>
        public static bool ExportIsEnabled
        {
            get
            {
                // Export is offered for every manufacturer except MAGNET.
                return CaldaRel.ApplicationFeatures.Instance.ApplicationManufacturer != "MAGNET";
            }
        }

        /// <summary>
        /// Acquires an access token for Magnet Live, from the single sign on provided authorization code.
        /// </summary>
        /// <param name="authorizationCode">An authorization code for SSO.</param>
        public async static Task<string> GetLiveAccessToken(string authorizationCode)
        {
            var content = new StringContent(
                JsonConvert.SerializeObject(new
                    {
                        authorization_code = authorizationCode
                    }), 
                Encoding.UTF8,
                "application/json");

            var uri = new Uri(MagnetLiveHelper.GetEndPointUrl("api/v1/user/transfer-token"));

            // A new client per call is disposed once the response is read.
            using (var httpClient = new HttpClient())
            using (var response = await httpClient.PostAsync(uri, content))
            {
                var jsonString = await response.Content.ReadAsStringAsync();
                // The status code is not checked; a body without access_token returns null, and a
                // non-JSON body throws.
                return JObject.Parse(jsonString).Value<string>("access_token");
            }
        }
    }
}
