/*
 * Runs an in-process MQTT broker for each test and drives the notifications service against it the
 * way the backend would: a separate client publishes an event, and the test checks which commands
 * the service raises and what it publishes back on the 'delivered' topic. The Recorder stands in
 * for the event sink, the user, the posture sender and the timer at once, so every reaction lands
 * in one ordered record. The second test wires a real feature-flags component to an event broker
 * to follow a push through to a refetch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using MQTTnet;
using MQTTnet.Server;
using CalsaTra.Common.Domain.FeatureFlags;
using CalsaTra.Domain.Api;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Api.Models.DeviceSecurityPosture;
using CalsaTra.Domain.DeviceSecurityPosture;
using CalsaTra.Domain.FeatureFlags;
using CalsaTra.Domain.ThreatBlock;
using CalsaTra.Domain.ThreatProtection.Models;
using CalsaTra.Domain.User;
using CalsaTra.Infrastructure.ApiNotify;

namespace CalsaTra.Infrastructure.Tests
{
    public class MqttNotificationsTests : IAsyncLifetime
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own port and broker.
        /// </summary>
        private readonly int _port = FreePort();
        private readonly List<string> _acknowledged = new();
        private MqttServer _broker;

        private class Recorder : RecordingEvents, IUser, IDspCheckResultsSender, CalsaTra.Domain.Timer.ITimer
        {
            public Task Logout(bool isRemoteInitiated = false) => Publish($"Logout({isRemoteInitiated})");
            public Task ForceSend(CancellationToken cancellationToken) => Publish("ForceSend");
            /// <summary>
            /// Scheduled work runs at once and ignores the interval, so delayed reactions show up
            /// without waiting.
            /// </summary>
            public void ScheduleOnce(TimeSpan interval, Func<Task> task) => task();
            public void ScheduleOnce(TimeSpan interval, Action action) => action();
            public void ScheduleWithBigDelay(Func<Task> task) => task();
            public void Stop() { }
            /// <summary>
            /// Login and the members below it throw; these tests expect the service never to call
            /// them.
            /// </summary>
            public Task Login(string o, string u, SecureString p, CancellationToken c = default) => throw new NotSupportedException();
            public Task LoginMfa(string o, string v, MfaType m, CancellationToken c = default) => throw new NotSupportedException();
            public Task LoginWith3rdParty(string o, AuthenticationProvider a, CancellationToken c = default) => throw new NotSupportedException();
            public Task TryLoginFromStorage() => throw new NotSupportedException();
            public void RefreshRemoteSettings() => throw new NotSupportedException();
            public Task DisableMfaMethod(MfaType m, string v, VerificationType t, CancellationToken c = default) => throw new NotSupportedException();
            public Task<List<string>> VerifySms(string v, CancellationToken c = default) => throw new NotSupportedException();
            public Task<List<string>> VerifyTotp(string s, string v, CancellationToken c = default) => throw new NotSupportedException();
        }

        private static int FreePort()
        {
            // Port 0 lets the OS choose a free port, which is read back from the bound endpoint
            // before the listener is released.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public async Task InitializeAsync()
        {
            _broker = new MqttServerFactory().CreateMqttServer(new MqttServerOptionsBuilder().WithDefaultEndpoint().WithDefaultEndpointPort(_port).Build());
            // Records the payloads published on 'delivered', which are the service's
            // acknowledgements. The lock is there because the broker calls this handler on its own
            // threads.
            _broker.InterceptingPublishAsync += e =>
            {
                if (e.ApplicationMessage.Topic == "delivered")
                    lock (_acknowledged) _acknowledged.Add(e.ApplicationMessage.ConvertPayloadToString());
                return Task.CompletedTask;
            };
            await _broker.StartAsync();
        }

        public async Task DisposeAsync() => await _broker.StopAsync();

        /// <summary>
        /// Each row gives the topic, the event type, and the records expected in order: a command
        /// type, or a string for the Logout and ForceSend calls. A member activation is expected to
        /// expire both gateways and user services.
        /// </summary>
        [Theory]
        [InlineData("gateway_events", "lorberel_teams.gateway.updated", typeof(ExpireDataCmd<List<Gateway>>))]
        [InlineData("member_events", "lorberel_teams.member.activated", typeof(ExpireDataCmd<List<Gateway>>), typeof(ExpireDataCmd<List<UserService>>))]
        [InlineData("settings_events", "lorberel_teams.setting.saved", typeof(ExpireDataCmd<UserCentralizedSettings>))]
        [InlineData("dns_events", "lorberel_teams.dns_server.updated", typeof(ExpireDataCmd<ThreatBlockConfiguration>))]
        [InlineData("member_events", "lorberel_teams.member.service_credentials_changed", typeof(ExpireDataCmd<ServiceCredentials>))]
        [InlineData("dsp_events", "lorberel_teams.device_security_posture.rules.updated", typeof(ExpireDataCmd<DspRulesResponse>))]
        [InlineData("dsp_events", "lorberel_teams.device_security_posture.device.confirmed", "ForceSend")]
        [InlineData("threat_protection", "calsatra.threat_protection.settings_changed", typeof(ExpireDataCmd<ThreatProtectConfig>))]
        [InlineData("device_events", "calsatra.device_events.logout", "Logout(True)")]
        public async Task A_pushed_event_is_acknowledged_and_expires_the_data_it_names(string topic, string eventType, params object[] expected)
        {
            var recorder = new Recorder();
            var service = new MqttNotificationsService("", new NullLog(), recorder, recorder, recorder, recorder);
            await service.StartListening(new NotificationTokens { Endpoint = $"mqtt://127.0.0.1:{_port}", Username = "u", Password = "p" }, "app-user-1", default);

            using var backend = new MqttClientFactory().CreateMqttClient();
            await backend.ConnectAsync(new MqttClientOptionsBuilder().WithTcpServer("127.0.0.1", _port).Build());
            // The payload nests the event type under message.data.event.type and a message id
            // under message.data.metadata; the service is expected to echo that metadata object
            // back on 'delivered'.
            await backend.PublishStringAsync(topic, $"{{\"message\":{{\"data\":{{\"event\":{{\"type\":\"{eventType}\"}},\"metadata\":{{\"message_id\":\"m-7\"}}}}}}}}");

            // Polls for at most 100 × 50 ms, that is five seconds, until as many records as
            // expected have arrived and an acknowledgement has been seen.
            for (var i = 0; i < 100 && (recorder.Snapshot().Count < expected.Length || _acknowledged.Count == 0); i++)
                await Task.Delay(50);
            await service.Stop();

            // Strings are compared as they are and every other record by its type, matching the
            // mixed InlineData values.
            Assert.Equal(expected, recorder.Snapshot().Select(m => m as string ?? (object)m.GetType()));
            Assert.Equal(new[] { "{\"message_id\":\"m-7\"}" }, _acknowledged);
        }

        private class FlagsApi : FeatureFlagsPublic.IFeatureFlagsApi
        {
            /// <summary>
            /// Mutable so the test can change what the next fetch returns; each fetch reports a
            /// one-hour expiry.
            /// </summary>
            public FeatureFlag[] Flags = { FeatureFlag.TermsOfServicePopup };
            public Task<Expiring<PublicFeatureFlagsDto>> GetPublic(CancellationToken cancellationToken = default) =>
                Task.FromResult(new Expiring<PublicFeatureFlagsDto> { ExpiresIn = TimeSpan.FromHours(1), Data = new PublicFeatureFlagsDto { Flags = Flags.ToList() } });
        }

        [Fact]
        public async Task A_feature_flags_push_has_the_flags_refetched()
        {
            var events = Broker.Create();
            var api = new FlagsApi();
            var refreshTimer = new ManualTimer();
            var flags = new FeatureFlagsPublic(api, events, refreshTimer, new CalsaTra.Domain.Repository.AppContextRepository(new MemoryRepository()), new NullLog(), new Clock());
            events.Subscribe(flags);
            var changes = new Recorder<FeatureFlagsChangedEvent>(events);
            var privateExpired = new Recorder<ExpireDataCmd<PrivateFeatureFlagsDto>>(events);
            // Logging out and then firing the refresh timer makes the first fetch, which is
            // expected to give the first change with the single initial flag.
            await flags.Handle(new CalsaTra.Domain.User.Events.UserLoggedOutEvent());
            await refreshTimer.Fire();
            var recorder = new Recorder();
            // Here the service publishes into the shared event broker, so its commands reach the
            // subscribed feature-flags component instead of a recorder.
            var service = new MqttNotificationsService("", new NullLog(), events, recorder, recorder, recorder);
            await service.StartListening(new NotificationTokens { Endpoint = $"mqtt://127.0.0.1:{_port}", Username = "u", Password = "p" }, "app-user-1", default);

            // Changed before the push, so the refetch that the push causes returns two flags.
            api.Flags = new[] { FeatureFlag.TermsOfServicePopup, FeatureFlag.NcpValsaLia };
            using var backend = new MqttClientFactory().CreateMqttClient();
            await backend.ConnectAsync(new MqttClientOptionsBuilder().WithTcpServer("127.0.0.1", _port).Build());
            await backend.PublishStringAsync("settings_events", "{\"message\":{\"data\":{\"event\":{\"type\":\"calsatra.feature-flags.updated\"}}}}");
            // Waits up to five seconds for the push to reschedule the refresh at 10 ms, then fires
            // it by hand.
            for (var i = 0; i < 100 && refreshTimer.Due != TimeSpan.FromMilliseconds(10); i++)
                await Task.Delay(50);
            await refreshTimer.Fire();
            await service.Stop();

            Assert.Equal(new[] { "TermsOfServicePopup", "TermsOfServicePopup,NcpValsaLia" }, changes.Got.Select(c => string.Join(",", c.Flags)));
            // The push is also expected to lead to exactly one expiry of the private flags.
            Assert.Single(privateExpired.Got);
        }
    }
}
