/*
 * Runs one table-driven check per API client. Each Case pairs a call made through the test harness
 * with the HTTP method and full URI it must send, an optional body fragment, a canned reply and an
 * optional check of the mapped result. The theory's data comes from the dictionary keys, so each
 * new entry becomes a new test case. A separate test covers MFA disabling, which sends its
 * verification in headers rather than in the body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.FeatureFlags;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Api.Models.DeviceSecurityPosture;
using CalsaTra.Domain.DeviceSecurityPosture;
using CalsaTra.Domain.Settings.Tracking;
using CalsaTra.Infrastructure.Api;

namespace CalsaTra.Infrastructure.Tests
{
    public class ApiClientsTests
    {
        /// <summary>
        /// Call returns object so clients with different result types fit one record. Each Check
        /// casts the result back to the type its client produces.
        /// </summary>
        private record Case(Func<Harness, Task<object>> Call, string Method, string Uri, string Body, string Reply, Action<object> Check);

        /// <summary>
        /// Turns a task with no result into one yielding null, so calls that return nothing fit
        /// Call; their Check is null.
        /// </summary>
        private static async Task<object> Done(Task task) { await task; return null; }

        private static readonly Dictionary<string, Case> Cases = new()
        {
            ["app version status"] = new(async h => await h.Make<AppVersioningApi>().GetStatus(),
                "GET", "https://api.test/v1/app-versions/status", null, "{\"status\":\"critical\",\"supported_version\":\"2.3.4\"}",
                r => Assert.Equal((SupportabilityLevel.Critical, new System.Version(2, 3, 4), TimeSpan.FromHours(1)),
                    (((Expiring<SupportabilityLevelInfo>)r).Data.Level, ((Expiring<SupportabilityLevelInfo>)r).Data.MinSupportedVersion.Value, ((Expiring<SupportabilityLevelInfo>)r).ExpiresIn.Value))),
            ["organisation sign-in methods"] = new(async h => await h.Make<OrganizationsApi>().GetAuthenticationMethods("acme"),
                "GET", "https://auth.test/v1/authentication-methods?organization=acme", null, "[{\"method\":\"email_password\"},{\"method\":\"okta\"}]",
                r => Assert.Equal(new[] { AuthenticationMethodType.EmailPassword, AuthenticationMethodType.Okta }, (IEnumerable<AuthenticationMethodType>)r)),
            ["dsp rules"] = new(async h => await h.Make<DspApi>().GetRules(),
                "GET", "https://api.test/v1/device-security-posture/platforms/windows/rules", null,
                "{\"string_criteria\":[{\"identifier\":\"s1\",\"path\":\"C:/a\"}],\"boolean_criteria\":[{\"identifier\":\"b1\"}]}",
                r => Assert.Equal(("s1", "C:/a", "b1"), (((Expiring<DspRulesResponse>)r).Data.StringCriteria[0].Identifier,
                    ((Expiring<DspRulesResponse>)r).Data.StringCriteria[0].Path, ((Expiring<DspRulesResponse>)r).Data.BooleanCriteria[0].Identifier))),
            ["dsp compliance"] = new(async h => await h.Make<DspApi>().GetPreliminaryInstruction("device-1"),
                "GET", "https://api.test/v1/device-security-posture/devices/device-1/compliance", null, "{\"status\":\"block\"}",
                r => Assert.Equal(DspInstruction.Block, r)),
            ["dsp evaluation"] = new(async h => await h.Make<DspApi>().EvaluateDevice(new DspCheckResult("device-1", "1.2.3", Array.Empty<CalsaTra.Domain.DeviceSecurityPosture.CheckResults.DspRuleResult>())),
                "POST", "https://api.test/v2/device-security-posture/device/evaluate", "\"device_identifier\":\"device-1\",\"calsatra_version\":\"1.2.3\"",
                "{\"status\":\"allow\"}", r => Assert.Equal(DspInstruction.Allow, r)),
            ["private feature flags"] = new(async h => await h.Make<FeatureFlagsApi>().GetPrivate(),
                "GET", "https://api.test/v1/enabled-features/private", null, "[\"NcpValsaLia\",\"NotAFlagYet\"]",
                r => Assert.Equal(new[] { FeatureFlag.NcpValsaLia }, ((Expiring<CalsaTra.Domain.FeatureFlags.PrivateFeatureFlagsDto>)r).Data.Flags)),
            ["custom dns"] = new(async h => await h.Make<GatewaysApi>().GetCustomDns(),
                "GET", "https://api.test/v1/servers/custom-dns", null, "[{\"hostname\":\"o.test\",\"custom_dns\":\"10.0.0.53, 10.0.0.54\"},{\"hostname\":\"x.test\",\"custom_dns\":\"bad\"}]",
                r => Assert.Equal(("o.test", "10.0.0.53", "10.0.0.54"), (((List<CustomDns>)r).Single().ServerHostname,
                    ((List<CustomDns>)r).Single().DnsServers.PrimaryDns.Value.ToString(), ((List<CustomDns>)r).Single().DnsServers.SecondaryDns.Value.ToString()))),
            ["ip insight of the tunnel"] = new(async h => await h.Make<InsightsApi>().GetIpInsightFromVpnConnectionInfo(IPAddress.Parse("192.0.2.1"), IPAddress.Parse("10.5.0.2"), VpnTechnology.ValsaLia),
                "GET", "https://api.test/v1/open-connections/locations?server_ip=192.0.2.1&private_ip=10.5.0.2&protocol=valsalia", null,
                "{\"country\":\"Lithuania\",\"country_code\":\"LT\",\"protected\":true,\"latitude\":54.7,\"longitude\":25.3,\"ip\":\"192.0.2.1\"}",
                r => Assert.Equal(("LT", true, "192.0.2.1", 54.7), (((Expiring<IpInsight>)r).Data.CountryCode, ((Expiring<IpInsight>)r).Data.IsProtected,
                    ((Expiring<IpInsight>)r).Data.Ip.Value.ToString(), ((Expiring<IpInsight>)r).Data.Coordinates.Value.Latitude))),
            ["sms verification code"] = new(h => Done(h.Make<MfaEnableApi>().GetSmsCode("+37060000000")),
                "POST", "https://api.test/v1/users/current/2fa/sms/verification", "phone_no=%2B37060000000", "", null),
            ["mfa configuration"] = new(async h => await h.Make<MfaConfigurationApi>().GetMfaConfiguration(),
                "GET", "https://api.test/v1/users/current/2fa/configuration", null, "[{\"enabled\":true,\"method\":\"totp\"}]",
                r => Assert.Equal(new MfaConfigurationItem { Enabled = true, Method = MfaType.Totp }, ((Expiring<List<MfaConfigurationItem>>)r).Data.Single())),
            ["verification e-mail"] = new(h => Done(h.Make<UserVerificationApi>().SendVerificationCode()),
                "POST", "https://api.test/v1/users/current/verification-code", null, "", null),
            ["notification tokens"] = new(async h => await h.Make<NotificationsApi>().GetNotificationTokens("U1"),
                "POST", "https://api.test/v1/notifications/tokens", "app_user_uid=U1&platform_id=200",
                "{\"endpoint\":\"mqtts://mq.test:8883\",\"username\":\"u\",\"password\":\"p\"}",
                r => Assert.Equal("mqtts://mq.test:8883", ((NotificationTokens)r).Endpoint)),
            ["service credentials"] = new(async h => await h.Make<ServiceCredentialsApi>().GetServicesCredentials(),
                "GET", "https://api.test/v1/users/services/credentials", null, "{\"username\":\"vpn-user\",\"password\":\"vpn-pass\"}",
                r => Assert.Equal("vpn-user", (string)((ServiceCredentials)r).Username)),
            ["one tracked setting"] = new(h => Done(h.Make<SettingsTrackingApi>().SendSingle(new SettingChangedTrackingInfo(true, "kill_switch"), "device-1", 42, default)),
                "PATCH", "https://api.test/v1/device-settings/kill_switch", "{\"device_id\":\"device-1\",\"updated_at\":42,\"value\":true}", "", null),
            ["all tracked settings"] = new(h => Done(h.Make<SettingsTrackingApi>().SendAll(new[] { new SettingChangedTrackingInfo("auto", "vpn_protocol") }, "device-1", 42, default)),
                "POST", "https://api.test/v1/device-settings",
                "{\"device_id\":\"device-1\",\"settings\":[{\"value\":\"auto\",\"setting_identifier\":\"vpn_protocol\"}],\"updated_at\":42}", "", null),
            ["smart access name"] = new(async h => await h.Make<SmartAccessApi>().SetSmartAccessDnsName("device-1", "laptop"),
                "POST", "https://api.test/v1/devices/device-1/smartaccess", "smart_access_name=laptop",
                "{\"smart_access_name\":\"laptop\",\"smart_access_fqdn\":\"laptop.acme.test\"}",
                r => Assert.Equal("laptop.acme.test", ((SmartAccessInfo)r).SmartAccessFqdn)),
            ["threat block dns"] = new(async h => await h.Make<ThreatBlockApi>().GetThreatBlockDns(),
                "GET", "https://api.test/v1/dns/cybersec", null, "[{\"ip_address\":\"198.51.100.1\"},{\"ip_address\":\"198.51.100.2\"}]",
                r => Assert.Equal("198.51.100.2", ((Expiring<CalsaTra.Domain.ThreatBlock.ThreatBlockConfiguration>)r).Data.DnsServers.SecondaryDns.Value.ToString())),
            ["threat protection configuration"] = new(async h => await h.Make<ThreatProtectApi>().GetConfiguration(),
                "GET", "https://api.test/v1/threat-protection/configuration", null,
                "{\"tp_base_address\":\"https://tp.test\",\"is_machine_learning_enabled\":true,\"is_deep_scan_enabled\":false}",
                r => Assert.Equal(new Uri("https://tp.test"), ((Expiring<CalsaTra.Domain.ThreatProtection.Models.ThreatProtectConfig>)r).Data.TpBaseAddress)),
            ["user"] = new(async h => await h.Make<UserInfoApi>().GetCurrentUser(),
                "GET", "https://api.test/v1/users/current", null, "{\"id\":\"42\",\"email\":\"a@b.example\"}",
                r => Assert.Equal(("42", "a@b.example"), (((UserInfo)r).Identifier, ((UserInfo)r).Email))),
            ["user services"] = new(async h => await h.Make<UserServicesApi>().GetUserServices(),
                "GET", "https://api.test/v1/users/services", null,
                "[{\"expires_at\":\"2027-01-01T00:00:00Z\",\"ignore_expires_at\":false,\"service\":{\"identifier\":\"vpn\"}}]",
                r => Assert.Equal(("vpn", new DateTime(2027, 1, 1)), (((Expiring<List<UserService>>)r).Data[0].ServiceIdentifier, ((Expiring<List<UserService>>)r).Data[0].ExpiresAt.Value.Date))),
            ["valsalia key"] = new(h => Done(h.Make<ValsaLiaApi>().UploadValsaLiaPublicKey("PUB+KEY")),
                "POST", "https://api.test/v1/users/valsalia-keys", "key=PUB%2BKEY", "", null),
            ["centralised settings"] = new(async h => await h.Make<UserCentralizedSettingsApi>().Get(),
                "GET", "https://api.test/v1/app-settings", null,
                "{\"kill_switch\":{\"is_enforced\":true,\"enabled\":true},\"auto_connect\":{\"is_enforced\":false,\"auto_connect_on_untrusted_wifi_enabled\":true,\"gateway\":\"de\"}," +
                "\"trusted_wifi_networks\":{\"is_enforced\":true,\"networks\":[{\"ssid\":\"Office\",\"bssid\":[\"AA-BB-CC-DD-EE-FF\"],\"security_type\":\"wpa2-enterprise\"," +
                "\"device_ip_range\":{\"address\":{\"byte_1\":10,\"byte_2\":1,\"byte_3\":0,\"byte_4\":0},\"mask_length\":16},\"dns_servers\":[\"10.1.0.1\"]},{\"ssid\":\"Bad\",\"security_type\":\"wep\"}]}}",
                r =>
                {
                    // Centralised settings reply: two networks are listed, and the one with "wep"
                    // security is expected to be dropped.
                    var s = ((Expiring<UserCentralizedSettings>)r).Data;
                    // Single succeeds only if "Bad" was discarded and "Office" alone remains.
                    var office = s.TrustedWifiNetworks.Networks.Single();
                    // The reply has no always-on section, yet AlwaysOnVpn must be present and read
                    // as not enabled.
                    Assert.Equal((true, true, "de", false), (s.KillSwitch.Enabled, s.KillSwitch.IsEnforced, s.AutoConnect.Gateway, s.AlwaysOnVpn.Enabled));
                    Assert.Equal((WiFiSecurityType.WpaOrEnterprise, true, 16), (office.SecurityType.Value, office.DeviceIpRange.Value.Contains(IPAddress.Parse("10.1.200.3")), office.DeviceIpRange.Value.MaskLength));
                }),
        };

        /// <summary>
        /// Wraps each key in a one-element array, the row shape MemberData passes to the theory.
        /// </summary>
        public static IEnumerable<object[]> Names => Cases.Keys.Select(k => new object[] { k });

        [Theory]
        [MemberData(nameof(Names))]
        public async Task Each_client_sends_its_request_and_maps_the_reply(string name)
        {
            var c = Cases[name];
            var h = new Harness();
            // The reply is queued before the call, because the client sends its request and reads
            // the reply during Call.
            h.Backend.Reply(c.Reply);

            var result = await c.Call(h);

            // Method and full URI, query string included, must match the last request sent.
            Assert.Equal((c.Method, c.Uri), (h.Last.Method, h.Last.Uri));
            // The body is checked with Contains, so a fragment is enough. A null Body skips the
            // check, as for GET requests.
            if (c.Body != null) Assert.Contains(c.Body, h.Last.Body);
            c.Check?.Invoke(result);
        }

        [Fact]
        public async Task Disabling_mfa_sends_the_verification_in_headers()
        {
            // No reply is queued; only the outgoing request is inspected.
            var h = new Harness();
            await h.Make<MfaDisableApi>().DisableMfaMethod(MfaType.Sms, "pw", VerificationType.Password);

            // The method goes in the v2 path as "sms". The verification type and code travel as
            // X-Verification-Type "password" and X-Verification-Code "pw".
            Assert.Equal(("https://api.test/v2/users/current/2fa/sms", "password", "pw"), (h.Last.Uri,
                h.Last.Request.Headers.GetValues("X-Verification-Type").Single(), h.Last.Request.Headers.GetValues("X-Verification-Code").Single()));
        }
    }
}
