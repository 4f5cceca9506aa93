/*
 * Tests domain settings by wiring real setting objects to an in-memory event broker and a user
 * repository, publishing settings or state events, and asserting on the change events or
 * connection calls that result. Each test builds its own broker and repository and sets a user
 * before building any setting. Settings that must react to published events are subscribed to the
 * broker first. The cases cover organisation enforcement of the kill switch, a settings payload
 * with no LAN access section, when always-on starts a connection, and reconnecting after a
 * protocol change.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CalsaTra.Domain.AlwaysOnVpn;
using CalsaTra.Domain.AlwaysOnVpn.Events;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Repository;
using CalsaTra.Domain.Settings.AlwaysOnVpn;
using CalsaTra.Domain.Settings.AppStartAutoConnect;
using CalsaTra.Domain.Settings.KillSwitch;
using CalsaTra.Domain.Settings.Protocol;
using CalsaTra.Domain.User.Events;
using CalsaTra.Domain.Vpn.Models;
using CalsaTra.Domain.VpnStatus;
using DalnoTro.Utils;

namespace CalsaTra.Domain.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// Builds a centralized-settings event whose only section is the kill switch, so every
        /// other section is left unset; the LAN access test depends on that. The second constructor
        /// argument is true in every call here.
        /// </summary>
        private static UserCentralizedSettingsChangedEvent KillSwitch(bool isEnforced, bool enabled)
            => new(new UserCentralizedSettings { KillSwitch = new BoolSetting { IsEnforced = isEnforced, Enabled = enabled } }, true);

        [Fact]
        public async Task Enforced_organisation_value_overrides_the_users_until_enforcement_ends()
        {
            var events = Broker.Create();
            var userRepository = new UserSettingsAndCacheRepository(new MemoryRepository(), new NullLog());
            // The setting built next reads and stores its value through this repository, so a user
            // is set on it before any setting is created.
            userRepository.SetUser("user-1");
            var setting = new IsKillSwitchEnabledSetting(events, userRepository, new NullLog());
            // Subscribing is what delivers the centralized-settings events published below to the
            // setting.
            events.Subscribe(setting);
            var changes = new Recorder<IsKillSwitchEnabledChangedEvent>(events);
            // Formats the most recent change as "value/forced". For example, "True/False" means
            // enabled and not forced by the organisation.
            string Last() => $"{changes.Got.Last().NewValue.Value}/{changes.Got.Last().IsForced}";

            // With the organisation value not enforced, the user's overwrite to true wins and is
            // reported as not forced.
            await events.Publish(KillSwitch(isEnforced: false, enabled: false));
            await setting.Overwrite(true);
            Assert.Equal("True/False", Last());

            // Once enforcement starts, the organisation's false replaces the user's true and is
            // flagged as forced.
            await events.Publish(KillSwitch(isEnforced: true, enabled: false));
            Assert.Equal("False/True", Last());

            // A user overwrite while enforcement holds must not change the outcome, so the latest
            // recorded change still reads "False/True".
            await setting.Overwrite(true);
            Assert.Equal("False/True", Last());

            // When enforcement ends, the user's earlier true comes back. This shows the user value
            // was kept through the forced period.
            await events.Publish(KillSwitch(isEnforced: false, enabled: false));
            Assert.Equal("True/False", Last());
        }

        [Fact]
        public async Task Settings_without_a_lan_access_section_leave_lan_access_not_enforced()
        {
            var events = Broker.Create();
            var userRepository = new UserSettingsAndCacheRepository(new MemoryRepository(), new NullLog());
            userRepository.SetUser("user-1");
            var setting = new Settings.LanAccess.LanAccessSetting(events, userRepository, new NullLog());
            events.Subscribe(setting);
            var changes = new Recorder<Settings.LanAccess.LanAccessSettingChangedEvent>(events);

            // An enforced kill-switch section must not be read as enforcing LAN access, which has
            // no section in this payload.
            await events.Publish(KillSwitch(isEnforced: true, enabled: true));
            await setting.Overwrite(true);

            // The user's overwrite is reported as-is and not forced, so a missing section leaves
            // LAN access under the user's control.
            Assert.Equal("True/False", $"{changes.Got.Last().NewValue.Value}/{changes.Got.Last().IsForced}");
        }

        /// <summary>
        /// Each step is "on"/"off" (an always-on change from storage), "ON"/"OFF" (from an online
        /// fetch) or "is-off" (the service reports always-on currently off).
        /// </summary>
        [Theory]
        [InlineData("ON", 1)]
        [InlineData("on", 0)]
        [InlineData("off on", 1)]
        [InlineData("on ON", 0)]
        [InlineData("on is-off on", 1)]
        public async Task Always_on_connects_only_when_it_turns_on(string steps, int connects)
        {
            var events = Broker.Create();
            var userRepository = new UserSettingsAndCacheRepository(new MemoryRepository(), new NullLog());
            userRepository.SetUser("user-1");
            var connection = new Connection();
            var autoConnect = new AlwaysOnVpnAutoConnect(new IsAppStartAutoConnectEnabledSetting(events, userRepository, new NullLog()),
                connection, new NullLog());

            // Worked cases from the data. "ON" alone connects once. A single "on" from storage
            // does not connect. "off on" connects once because the value really turns on. In "on
            // ON" the value is already on, so there are 0 connects. In "on is-off on", the is-off
            // report lets the second "on" connect once.
            foreach (var step in steps.Split(' '))
            {
                if (step == "is-off")
                    await autoConnect.Handle(new AlwaysOnVpnCurrentlyIsOffEvent(false));
                else
                    await autoConnect.Handle(new AlwaysOnVpnEnabledChangedEvent(step.ToLower() == "on", false, step.ToUpper() == step));
            }

            // The expected count is compared with the number held in the connection's Ensured
            // value.
            Assert.Equal(connects, connection.Ensured);
        }

        /// <summary>
        /// Acts as both the current connection and the VPN. It always reports itself active, has no
        /// attempt info, exposes whatever gateway the test sets, and records every gateway id
        /// passed to Connect.
        /// </summary>
        private class ConnectedTo : ICurrentConnection, Vpn.IVpn
        {
            public readonly List<string> Connects = new();
            public bool IsActive => true;
            public ConnectionAttemptInfo ActiveInfo => null;
            public Option<Gateway> ActiveGateway { get; init; }
            public Task Connect(string gatewayId) { Connects.Add(gatewayId); return Task.CompletedTask; }
            public Task Disconnect() => Task.CompletedTask;
        }

        [Fact]
        public async Task Picking_a_specific_protocol_while_connected_reconnects_to_the_same_gateway()
        {
            var userRepository = new UserSettingsAndCacheRepository(new MemoryRepository(), new NullLog());
            userRepository.SetUser("user-1");
            var connection = new ConnectedTo
            {
                ActiveGateway = new Gateway { Identifier = "de", Name = "de", Servers = new[] { new Server { Technology = VpnTechnology.OpenTcp } } }
            };
            var setting = new VpnProtocolSetting(Broker.Create(), userRepository, new NullLog(), new Analytics.LoggingAnalytics(new NullLog()),
                connection, connection, new InlineMainThread());

            // The conflict for the chosen protocol is computed first and then passed into
            // SetVpnProtocol.
            var conflict = setting.GetConflict(VpnProtocolSettingSelection.OpenVpnTcp);
            await setting.SetVpnProtocol(VpnProtocolSettingSelection.OpenVpnTcp, conflict);

            // Exactly one connect, to "de", the active gateway's identifier. A protocol change
            // while connected reconnects to the same gateway rather than picking another.
            Assert.Equal(new[] { "de" }, connection.Connects);
        }
    }
}
