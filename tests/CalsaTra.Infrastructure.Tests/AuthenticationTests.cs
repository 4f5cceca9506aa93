/*
 * Exercises the authentication and MFA clients through the test harness. It covers form posts to
 * the auth host, storing and reusing tokens, second-factor and setup demands, single sign-on,
 * sign-out revocation, waiting for an exchange token, and mapping error bodies to domain
 * exceptions. Tests queue replies in the order their requests are expected. They then read
 * Backend.Requests by send position, or Last for the final request.
 */
using System;
using System.Linq;
using System.Net;
using System.Security;
using System.Threading.Tasks;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Exceptions.RemoteError;
using CalsaTra.Domain.User.Events;
using CalsaTra.Infrastructure.Api;
using CalsaTra.Infrastructure.Api.Extensions;

namespace CalsaTra.Infrastructure.Tests
{
    public class AuthenticationTests
    {
        /// <summary>
        /// Builds a SecureString one character at a time. For example, "p&amp;w" later shows up in
        /// the form body as p%26w.
        /// </summary>
        private static SecureString Password(string text)
        {
            var s = new SecureString();
            foreach (var c in text) s.AppendChar(c);
            return s;
        }

        [Fact]
        public async Task Login_posts_the_form_to_the_auth_host_and_stores_the_tokens_for_later_calls()
        {
            var h = new Harness();
            h.Backend.Reply("{\"token\":\"T1\",\"refresh_token\":\"R1\",\"uid\":\"U1\"}");

            await h.Make<AuthenticationApi>(Harness.ForAuthentication).Login("org", "a@b.example", Password("p&w"));

            Assert.Equal(("POST", "https://auth.test/v1/tokens"), (h.Last.Method, h.Last.Uri));
            // The form is URL-encoded: "@" becomes %40 and "&" in the password becomes %26.
            Assert.Equal("organization=org&email=a%40b.example&password=p%26w", h.Last.Body);
            Assert.Equal("device-1", h.Last.Request.Headers.GetValues("X-Device-Identifier").Single());
            var stored = await h.Repository.Get<B2BTokens>();
            Assert.Equal("U1", stored.Value.Uid);
            // Login both stores the tokens in the repository and publishes a single tokens-changed
            // event with the uid.
            Assert.Equal("U1", h.Events.Snapshot().OfType<TokensChangedEvent>().Single().NewValue.Uid);

            await h.Make<ValsaLiaApi>().UploadValsaLiaPublicKey("KEY");
            // A different client's later call carries the access token from the login as a bearer
            // header.
            Assert.Equal("Bearer T1", h.Last.Request.Headers.Authorization.ToString());

            // A new token store over the same repository, with its own events, loads what login
            // saved. The refresh token R1 survives as if after a restart.
            var restarted = new TokensStorageExtension(h.Repository, new RecordingEvents());
            Assert.True(await restarted.LoadFromRepository());
            Assert.Equal("R1", (await restarted.Get()).Value.RefreshToken);
        }

        [Fact]
        public async Task A_second_factor_demand_keeps_its_token_for_the_configuration_sms_and_code()
        {
            var h = new Harness();
            var api = h.Make<AuthenticationApi>(Harness.ForAuthentication);
            // Four replies, in order: a 401 with code 1040 and a 2fa_token, the method
            // configuration, an empty SMS reply, and the final tokens.
            h.Backend.Reply("{\"code\":1040,\"message\":\"2FA\",\"2fa_token\":\"MFA-1\"}", HttpStatusCode.Unauthorized)
                .Reply("[{\"enabled\":true,\"method\":\"sms\",\"configuration\":{\"phone_no\":\"+1***99\"}},{\"enabled\":false,\"method\":\"totp\"}]")
                .Reply("")
                .Reply("{\"token\":\"T2\",\"refresh_token\":\"R2\",\"uid\":\"U2\"}");

            // The 401 body becomes MustEnterMfaException carrying token MFA-1.
            var demand = await Assert.ThrowsAsync<MustEnterMfaException>(() => api.Login("org", "a@b.example", Password("p")));
            var configuration = await api.GetMfaConfiguration(demand.MfaToken);
            await api.SendMfaSms();
            await api.LoginMfa("123456", MfaType.Sms);

            Assert.Equal("MFA-1", demand.MfaToken);
            // The configuration request puts the MFA token in its path.
            Assert.Equal("https://auth.test/v1/2fa/configuration/MFA-1", h.Backend.Requests[1].Uri);
            // The masked phone number is read from the nested configuration.phone_no field.
            Assert.Equal(new MfaConfigurationItem { Enabled = true, Method = MfaType.Sms, MaskedPhoneNumber = "+1***99" }, configuration[0]);
            Assert.Equal(MfaType.Totp, configuration[1].Method);
            // SendMfaSms takes no token, yet its form carries MFA-1, so the client kept the token
            // from the demand.
            Assert.Equal(("POST", "2fa_token=MFA-1"), (h.Backend.Requests[2].Method, h.Backend.Requests[2].Body));
            Assert.Equal("2fa_token=MFA-1&code=123456&method=sms", h.Last.Body);
            // Completing the code stores the new tokens, uid U2.
            Assert.Equal("U2", (await h.Tokens.Get()).Value.Uid);
        }

        [Fact]
        public async Task A_setup_demand_lets_the_user_enrol_an_authenticator_with_the_setup_token()
        {
            var h = new Harness();
            // A 403 with code 1042 carries a setup token; then come the TOTP secret reply and the
            // recovery codes reply.
            h.Backend.Reply("{\"code\":1042,\"message\":\"setup 2FA\",\"2fa_setup_token\":\"SETUP-1\"}", HttpStatusCode.Forbidden)
                .Reply("{\"token\":\"SECRET\"}")
                .Reply("{\"recovery_codes\":[{\"code\":\"r1\"},{\"code\":\"r2\"}]}");

            var demand = await Assert.ThrowsAsync<MustSetupMfaException>(
                () => h.Make<AuthenticationApi>(Harness.ForAuthentication).Login("org", "a@b.example", Password("p")));
            var enable = h.Make<MfaEnableApi>();
            var secret = await enable.GetTotpSecret();
            var codes = await enable.VerifyTotp(secret, "654321");

            // The setup token from the 403 is kept and sent as the bearer for the TOTP secret
            // request.
            Assert.Equal("SETUP-1", h.MfaSetupTokenStorage.MfaSetupToken);
            Assert.Equal("https://api.test/v1/users/current/2fa/totp/token", h.Backend.Requests[1].Uri);
            Assert.Equal("Bearer SETUP-1", h.Backend.Requests[1].Request.Headers.Authorization.ToString());
            // The secret received, "SECRET", is posted back together with the user's code.
            Assert.Equal(("https://api.test/v1/users/current/2fa/totp", "code=654321&token=SECRET"), (h.Last.Uri, h.Last.Body));
            Assert.Equal(new[] { "r1", "r2" }, codes);
        }

        [Fact]
        public async Task Single_sign_on_sends_the_secret_hash_then_exchanges_the_token_with_the_secret()
        {
            var h = new Harness();
            var api = h.Make<AuthenticationApi>(Harness.ForAuthentication);
            h.Backend.Reply("{\"login_url\":\"https://idp.example/login\"}").Reply("{\"token\":\"T3\",\"refresh_token\":\"R3\",\"uid\":\"U3\"}");
            // A real factory is used, so the secret differs on every run; the expected bodies are
            // therefore built from it.
            var secret = new Sha256Random69BytesOAuthSecretFactory().Create();

            var info = await api.GetOAuthInfo("org", AuthenticationProvider.AzureAd, secret.SecretHash);
            await api.LoginWithOAuth("EXCHANGE", secret.Secret);

            Assert.Equal("https://idp.example/login", info.LoginUrl);
            Assert.Equal("https://auth.test/v2/oauth", h.Backend.Requests[0].Uri);
            // The challenge is the URL-encoded Base64 of the secret hash; the later verifier is
            // the same encoding of the secret itself.
            Assert.Equal("method=azure_ad&platform=windows&organization_identifier=org&target=platform&challenge="
                         + WebUtility.UrlEncode(Convert.ToBase64String(secret.SecretHash)), h.Backend.Requests[0].Body);
            Assert.Equal("exchange_token=EXCHANGE&verifier=" + WebUtility.UrlEncode(Convert.ToBase64String(secret.Secret)), h.Last.Body);
            Assert.Equal("U3", (await h.Tokens.Get()).Value.Uid);
        }

        [Theory]
        [InlineData(false, 1)]
        [InlineData(true, 0)]
        public async Task Sign_out_revokes_the_tokens_unless_the_server_ended_the_session(bool isRemoteInitiated, int deleteRequests)
        {
            var h = new Harness();
            h.Backend.Reply("{\"token\":\"T4\",\"refresh_token\":\"R4\",\"uid\":\"U4\"}");
            var api = h.Make<AuthenticationApi>(Harness.ForAuthentication);
            await api.Login("org", "a@b.example", Password("p"));

            // The pause lets any DELETE issued after SignOut returns reach the backend before
            // requests are counted.
            await api.SignOut(isRemoteInitiated);
            await Task.Delay(100);

            var deletes = h.Backend.Requests.Where(r => r.Method == "DELETE").ToList();
            // A local sign-out sends one DELETE; a remote-initiated one sends none.
            Assert.Equal(deleteRequests, deletes.Count);
            // Any revocation goes to the tokens endpoint with the bearer from the earlier login,
            // T4.
            Assert.All(deletes, d => Assert.Equal(("https://auth.test/v1/tokens", "Bearer T4"), (d.Uri, d.Request.Headers.Authorization.ToString())));
            // In both cases the stored tokens are removed and exactly one tokens-deleted event is
            // published.
            Assert.False((await h.Repository.Get<B2BTokens>()).HasValue);
            Assert.Single(h.Events.Snapshot().OfType<TokensDeletedEvent>());
        }

        [Fact]
        public async Task Cancelling_an_earlier_single_sign_on_leaves_the_newer_one_waiting_for_its_exchange_token()
        {
            var exchange = new CalsaTra.Infrastructure.User.OAuthExchangeToken(new NullLog());
            using var earlier = new System.Threading.CancellationTokenSource();
            // The earlier wait is abandoned, and a newer wait starts before the earlier one is
            // cancelled.
            _ = exchange.Receive(earlier.Token);
            var newer = exchange.Receive(System.Threading.CancellationToken.None);

            // Cancellation comes before Set. The newer wait must still receive "EXCHANGE" and not
            // be cancelled along with the earlier one.
            earlier.Cancel();
            exchange.Set("EXCHANGE");

            Assert.Equal("EXCHANGE", await newer);
        }

        [Theory]
        [InlineData(401, "{\"code\":1002,\"message\":\"bad credentials\"}", typeof(UnauthorizedException))]
        [InlineData(403, "{\"code\":1170,\"message\":\"device limit\"}", typeof(DeviceLimitReachedException))]
        [InlineData(404, "{\"code\":301005}", typeof(ConnectionDataNotFoundException))]
        [InlineData(422, "{\"code\":1008}", typeof(InvalidMultiFactorTokenException))]
        [InlineData(422, "{\"code\":301022}", typeof(InvalidMultiFactorSetupTokenException))]
        [InlineData(422, "{\"code\":301046}", typeof(InvalidVerificationCodeException))]
        [InlineData(422, "{\"code\":301016}", typeof(InvalidPhoneNumberException))]
        [InlineData(503, "Service Unavailable", typeof(InternalServerRemoteException))]
        [InlineData(400, "{\"code\":301028,\"message\":\"other\"}", typeof(DefaultRemoteException))]
        public async Task Error_bodies_become_the_exceptions_the_domain_catches(int status, string body, Type expected)
        {
            var h = new Harness();
            // The error body and status are queued as the only reply. For example, a non-JSON 503
            // body maps to InternalServerRemoteException, and unknown code 301028 falls back to
            // DefaultRemoteException.
            h.Backend.Reply(body, (HttpStatusCode)status);

            var thrown = await Record.ExceptionAsync(() => h.Make<ConnectionsApi>().SendConnectionInfo(
                new ConnectionInfo(IPAddress.Parse("10.0.0.2"), "device-1", "pc", IPAddress.Parse("192.0.2.1"), VpnTechnology.OpenUdp, true)));

            Assert.IsType(expected, thrown);
            // The request is still checked, to show it was formed correctly before the error came
            // back.
            Assert.Equal("server_ip=192.0.2.1&private_ip=10.0.0.2&protocol=openvpn_udp&device_name=pc&device_identifier=device-1", h.Last.Body);
            // The final true argument is sent as the query parameter sa_enabled=True.
            Assert.Equal("https://api.test/v1/connections?sa_enabled=True", h.Last.Uri);
        }
    }
}
