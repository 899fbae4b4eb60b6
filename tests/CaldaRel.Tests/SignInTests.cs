/*
 * Runs the OAuth2 sign-in flows of AuthenticationContext against a service provided by the class
 * fixture: password sign-in, refresh, token transfer, and a refused password. Each test instance
 * builds one context from the fixture's base address with "oauth2/" appended, plus the configured
 * client id and secret.
 */
using System;
using System.Threading.Tasks;
using CaldaRel.SSO;
using Xunit;

namespace CaldaRel.Tests
{
    public class SignInTests : IClassFixture<LiveServiceFixture>
    {
        private readonly AuthenticationContext context;

        public SignInTests(LiveServiceFixture service)
        {
            // As LoginUserControl builds it, with the address of the stand-in.
            var configuration = Configuration.Current;
            // The base address must end in a slash for "oauth2/" to be appended to it; without
            // one, Uri combination replaces the last segment.
            context = new AuthenticationContext
            {
                AuthenticationUri = new Uri(service.BaseUri, "oauth2/"),
                ClientId = configuration.ClientId,
                ClientSecret = configuration.ClientSecret,
            };
        }

        [Fact]
        public async Task PasswordRefreshAndTransferFlows()
        {
            var signedIn = await context.PasswordFlowAsync(LiveServiceFixture.User, LiveServiceFixture.Password);
            Assert.Equal(LiveServiceFixture.User, signedIn.User.Username);
            // The expiry must lie in the future, as seen in UTC.
            Assert.True(signedIn.ExpiresOn > DateTimeOffset.UtcNow);

            // The refresh must issue a new access token, not echo the old one.
            var refreshed = await context.RefreshFlowAsync(signedIn.RefreshToken);
            Assert.NotNull(refreshed.AccessToken);
            Assert.NotEqual(signedIn.AccessToken, refreshed.AccessToken);

            // Transfers the refreshed token to the other client id and expects a non-empty code
            // back.
            string code = await context.TransferTokenAsync(refreshed.AccessToken, Configuration.Current.LiveServiceClientId);
            Assert.False(string.IsNullOrEmpty(code));
        }

        [Fact]
        public async Task RefusedSignInGivesNoTokens()
        {
            // The error answers go through the same parsers: no tokens, no code.
            var refused = await context.PasswordFlowAsync(LiveServiceFixture.User, "wrong password");
            Assert.Null(refused.AccessToken);
            Assert.Null(refused.RefreshToken);
            Assert.Null(await context.TransferTokenAsync("not a token", Configuration.Current.LiveServiceClientId));
        }
    }
}
