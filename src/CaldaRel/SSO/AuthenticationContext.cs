/*
 * Obtains tokens from an OAuth2-style server over HTTP through three calls: a password grant, a
 * refresh grant, and a transfer that trades a bearer access token for an authorization code for
 * another client. Each public method checks its arguments and then checks that AuthenticationUri,
 * ClientId and ClientSecret are set. It then gives MakeRequest a builder that creates the POST
 * request and a parser for the response body. The three properties are the only shared state and
 * must be set before any call. They are read when the request is built, so changing them takes
 * effect on the next call.
 */
namespace CaldaRel.SSO
{
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Threading;
    using System.Threading.Tasks;

    public class AuthenticationContext
    {
        /// <summary>
        /// Password and refresh flows post to the same relative path, each resolved against
        /// AuthenticationUri. A base ending in oauth2/ gives oauth2/token, while a base without the
        /// trailing slash would have its last segment replaced.
        /// </summary>
        private const string PasswordFlowEndpoint = "token";
        private const string RefreshFlowEndpoint = "token";
        private const string TransferTokenEndpoint = "tokentransfer";
        /// <summary>
        /// Carries ClientId on the transfer request, which sends no client credentials in its body.
        /// </summary>
        private const string ClientIdHeader = "x-client-id";

        public Uri AuthenticationUri { get; set; }

        public string ClientId { get; set; }

        public string ClientSecret { get; set; }

        public Task<AuthenticationResult> PasswordFlowAsync(string username, string password, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Null and empty both throw ArgumentNullException, before any configuration check or
            // network call.
            if (string.IsNullOrEmpty(username))
            {
                throw new ArgumentNullException(nameof(username));
            }

            if (string.IsNullOrEmpty(password))
            {
                throw new ArgumentNullException(nameof(password));
            }

            EnsureContextIsKnown();

            return this.MakeRequest(
                () => this.BuildPasswordFlowRequest(username, password),
                Newtonsoft.Json.JsonConvert.DeserializeObject<AuthenticationResult>,
                cancellationToken);
        }

        public Task<AuthenticationResult> RefreshFlowAsync(string refreshToken, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (string.IsNullOrEmpty(refreshToken))
            {
                throw new ArgumentNullException(nameof(refreshToken));
            }

            EnsureContextIsKnown();

            return this.MakeRequest(
                () => this.BuildRefreshRequest(refreshToken),
                Newtonsoft.Json.JsonConvert.DeserializeObject<AuthenticationResult>,
                cancellationToken);
        }

        public Task<string> TransferTokenAsync(string accessToken, string transferClientId, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (string.IsNullOrEmpty(accessToken))
            {
                throw new ArgumentNullException(nameof(accessToken));
            }

            if (string.IsNullOrEmpty(transferClientId))
            {
                throw new ArgumentNullException(nameof(transferClientId));
            }

            EnsureContextIsKnown();

            // The transfer response is not mapped to a type; only the authorization_code string is
            // taken from the JSON object, so a body that is not a JSON object makes JObject.Parse
            // throw.
            Func<string, string> parse = json => JObject.Parse(json).Value<string>("authorization_code");

            return this.MakeRequest(
                () => this.BuildTransferTokenRequest(accessToken, transferClientId),
                parse,
                cancellationToken);
        }

        /// <summary>
        /// Checks only for null, so empty strings pass and reach the request as empty values. It
        /// throws InvalidOperationException naming the first missing property, in the order URI,
        /// client id, secret.
        /// </summary>
        private void EnsureContextIsKnown()
        {
            if (this.AuthenticationUri == null)
            {
                throw new InvalidOperationException($"Missing {nameof(this.AuthenticationUri)}");
            }

            if (this.ClientId == null)
            {
                throw new InvalidOperationException($"Missing {nameof(this.ClientId)}");
            }

            if (this.ClientSecret == null)
            {
                throw new InvalidOperationException($"Missing {nameof(this.ClientSecret)}");
            }
        }

        /// <summary>
        /// The request is built inside the using block, so it is disposed along with the response
        /// and the HttpClient, which is created anew on every call. The body is read as a string
        /// and handed to the parser whatever the status code, so the parser decides what an error
        /// body turns into.
        /// </summary>
        private async Task<T> MakeRequest<T>(Func<HttpRequestMessage> buildRequest, Func<string, T> parseContent, CancellationToken cancellationToken)
        {
            using (var request = buildRequest())
            using (var httpClient = new HttpClient())
            {
                using (var response = await httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false))
                {
                    var contentStr = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                    return parseContent(contentStr);
                }
            }
        }

        /// <summary>
        /// Form-encoded password grant that sends the user credentials with the client id and
        /// secret and asks for the offline scope.
        /// </summary>
        private HttpRequestMessage BuildPasswordFlowRequest(string username, string password)
        {
            var parameters = new List<KeyValuePair<string, string>>();
            parameters.Add(new KeyValuePair<string, string>("username", username));
            parameters.Add(new KeyValuePair<string, string>("password", password));
            parameters.Add(new KeyValuePair<string, string>("client_id", this.ClientId));
            parameters.Add(new KeyValuePair<string, string>("client_secret", this.ClientSecret));
            parameters.Add(new KeyValuePair<string, string>("grant_type", "password"));
            parameters.Add(new KeyValuePair<string, string>("scope", "offline"));

            return new HttpRequestMessage
            {
                Method = HttpMethod.Post,
                RequestUri = new Uri(this.AuthenticationUri, PasswordFlowEndpoint),
                Content = new FormUrlEncodedContent(parameters),
            };
        }

        /// <summary>
        /// Form-encoded refresh grant carrying the refresh token and client credentials, with no
        /// scope.
        /// </summary>
        private HttpRequestMessage BuildRefreshRequest(string refreshToken)
        {
            var parameters = new List<KeyValuePair<string, string>>();
            parameters.Add(new KeyValuePair<string, string>("refresh_token", refreshToken));
            parameters.Add(new KeyValuePair<string, string>("client_id", this.ClientId));
            parameters.Add(new KeyValuePair<string, string>("client_secret", this.ClientSecret));
            parameters.Add(new KeyValuePair<string, string>("grant_type", "refresh_token"));

            return new HttpRequestMessage
            {
                Method = HttpMethod.Post,
                RequestUri = new Uri(this.AuthenticationUri, RefreshFlowEndpoint),
                Content = new FormUrlEncodedContent(parameters),
            };
        }

        private HttpRequestMessage BuildTransferTokenRequest(string accessToken, string transferClientId)
        {
            var parameters = new List<KeyValuePair<string, string>>();
            parameters.Add(new KeyValuePair<string, string>("transfer_client_id", transferClientId));

            var request = new HttpRequestMessage
            {
                Method = HttpMethod.Post,
                RequestUri = new Uri(this.AuthenticationUri, TransferTokenEndpoint),
                Content = new FormUrlEncodedContent(parameters),
            };

            // The access token authenticates this call as a Bearer header, and the client id goes
            // in a custom header rather than in the form.
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            request.Headers.Add(ClientIdHeader, this.ClientId);

            return request;
        }
    }
}
