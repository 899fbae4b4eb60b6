// Stands in for the sign-in token service (POST oauth2/token with the password and refresh_token
// grants, POST oauth2/tokentransfer) and for the Live service's token exchange (POST
// api/v1/user/transfer-token). Only the user and password named on the command line sign in.
namespace LiveService
{
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// expires_in is always 3600 here and this stub never expires or rejects a token it has issued,
    /// whereas under OAuth 2.0 expires_in gives the access token's lifetime in seconds.
    /// </summary>
    public class SignInService
    {
        private readonly string user;
        private readonly string password;

        // Each issued token or code maps to the user it was issued for.
        private readonly Dictionary<string, string> accessTokens = new Dictionary<string, string>();
        private readonly Dictionary<string, string> refreshTokens = new Dictionary<string, string>();
        private readonly Dictionary<string, string> authorizationCodes = new Dictionary<string, string>();
        private readonly Dictionary<string, string> liveTokens = new Dictionary<string, string>();

        public SignInService(string user, string password)
        {
            this.user = user;
            this.password = password;
        }

        public Reply Handle(string method, string path, string authorization, string body)
        {
            if (method != "POST")
            {
                return Reply.Error(405, "method_not_allowed");
            }

            switch (path)
            {
                case "oauth2/token":
                    return this.Token(ReadForm(body));
                case "oauth2/tokentransfer":
                    return this.TokenTransfer(authorization, ReadForm(body));
                case "api/v1/user/transfer-token":
                    return this.LiveToken(Reply.Parse(body));
                default:
                    return Reply.Error(404, "not_found");
            }
        }

        private Reply Token(Dictionary<string, string> form)
        {
            string name;
            switch (Field(form, "grant_type"))
            {
                case "password":
                    if (Field(form, "username") != this.user || Field(form, "password") != this.password)
                    {
                        return Reply.Error(400, "invalid_grant");
                    }

                    name = this.user;
                    break;
                case "refresh_token":
                    if (!this.refreshTokens.TryGetValue(Field(form, "refresh_token") ?? string.Empty, out name))
                    {
                        return Reply.Error(400, "invalid_grant");
                    }

                    break;
                default:
                    return Reply.Error(400, "unsupported_grant_type");
            }

            return new Reply(200, new JObject
            {
                ["access_token"] = Issue(this.accessTokens, name),
                ["refresh_token"] = Issue(this.refreshTokens, name),
                ["token_type"] = "Bearer",
                ["expires_in"] = 3600,
                ["user"] = new JObject { ["id"] = name, ["username"] = name },
            });
        }

        private Reply TokenTransfer(string authorization, Dictionary<string, string> form)
        {
            const string Bearer = "Bearer ";
            string name;
            if (authorization == null || !authorization.StartsWith(Bearer) || !this.accessTokens.TryGetValue(authorization.Substring(Bearer.Length), out name))
            {
                return Reply.Error(401, "invalid_token");
            }

            if (string.IsNullOrEmpty(Field(form, "transfer_client_id")))
            {
                return Reply.Error(400, "invalid_request");
            }

            return new Reply(200, new JObject { ["authorization_code"] = Issue(this.authorizationCodes, name) });
        }

        private Reply LiveToken(JObject request)
        {
            // An authorization code is good for one exchange.
            string code = request.Value<string>("authorization_code") ?? string.Empty;
            string name;
            if (!this.authorizationCodes.TryGetValue(code, out name))
            {
                return Reply.Error(401, "invalid_grant");
            }

            this.authorizationCodes.Remove(code);
            return new Reply(200, new JObject { ["access_token"] = Issue(this.liveTokens, name) });
        }

        private static string Issue(Dictionary<string, string> issued, string name)
        {
            string token = Guid.NewGuid().ToString("N");
            issued[token] = name;
            return token;
        }

        private static string Field(Dictionary<string, string> form, string key) => form.TryGetValue(key, out var value) ? value : null;

        private static Dictionary<string, string> ReadForm(string body)
        {
            Func<string, string> decode = text => Uri.UnescapeDataString(text.Replace('+', ' '));
            return body.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(pair => pair.Split(new[] { '=' }, 2))
                .ToDictionary(pair => decode(pair[0]), pair => pair.Length > 1 ? decode(pair[1]) : string.Empty);
        }
    }
}
