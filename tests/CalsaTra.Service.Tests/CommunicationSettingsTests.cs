/*
 * Checks the settings part of the service's messaging. Theory rows built by Command and Event each
 * pair a listener or adapter with the message to send, so one test body covers every on/off
 * setting. Other tests check value settings, VPN protocol selection, failure reports and the
 * acknowledgement round trip. As in the other communication tests, contract and domain enums are
 * matched by member name. One test builds the real ServiceContainer instead of substitutes; it
 * publishes centralized settings on the real event bus and records what the auto-start setting
 * announces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.MainThread;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Settings;
using CalsaTra.Domain.Settings.Acknowledgement;
using CalsaTra.Domain.Settings.AlwaysOnVpn;
using CalsaTra.Domain.Settings.AppStartAutoConnect;
using CalsaTra.Domain.Settings.AutoConnectToGateway;
using CalsaTra.Domain.Settings.AutoStart;
using CalsaTra.Domain.Settings.FavoriteGateways;
using CalsaTra.Domain.Settings.KillSwitch;
using CalsaTra.Domain.Settings.LanAccess;
using CalsaTra.Domain.Settings.Protocol;
using CalsaTra.Domain.Settings.SmartAccess;
using CalsaTra.Domain.Settings.ThreatBlock;
using CalsaTra.Domain.Settings.ThreatProtection;
using CalsaTra.Domain.Settings.TrustedNetworks;
using CalsaTra.Domain.Settings.VpnNotifications;
using CalsaTra.Domain.Settings.WiFiAutoConnect;
using CalsaTra.Domain.User.Events;
using CalsaTra.Domain.VpnProtocolDisabling;
using CalsaTra.Domain.WiFi.TrustEvaluation;
using CalsaTra.Service.Communication.ServiceEvents;
using CalsaTra.Service.Communication.Settings.Acknowledgement;
using CalsaTra.Service.Communication.Settings.AlwaysOnVpn;
using CalsaTra.Service.Communication.Settings.AutoConnect;
using CalsaTra.Service.Communication.Settings.AutoStart;
using CalsaTra.Service.Communication.Settings.FailedActualize;
using CalsaTra.Service.Communication.Settings.FavoriteGateways;
using CalsaTra.Service.Communication.Settings.KillSwitch;
using CalsaTra.Service.Communication.Settings.LanAccess;
using CalsaTra.Service.Communication.Settings.ThreatBlock;
using CalsaTra.Service.Communication.Settings.ThreatProtect;
using CalsaTra.Service.Communication.Settings.VpnNotifications;
using CalsaTra.ServiceContracts.Settings.AppMessages;
using DalnoTro.Utils;
using NSubstitute;
using Msg = CalsaTra.ServiceContracts.Settings.ServiceMessages;
using DomainSelection = CalsaTra.Domain.Settings.Protocol.VpnProtocolSettingSelection;
using DomainConflict = CalsaTra.Domain.Settings.Protocol.ProtocolChangeConflict;
using ContractSelection = CalsaTra.ServiceContracts.Settings.VpnProtocolSettingSelection;
using ContractConflict = CalsaTra.ServiceContracts.Settings.ProtocolChangeConflict;

namespace CalsaTra.Service.Tests
{
    public class CommunicationSettingsTests
    {
        /// <summary>
        /// Builds one theory row from three parts. The first is the setting's type name, as a
        /// readable label. The second is a factory that creates a substitute of TSetting, lets
        /// listen subscribe a listener with it on the given server, and returns the substitute for
        /// checking. The third is the call that sends the set-to-true command. The substitute is
        /// created inside the factory, so every run starts with a fresh one.
        /// </summary>
        private static object[] Command<TSetting>(Action<TSetting, FakeMessagingServer> listen, Func<FakeMessagingServer, Task> sendTrue)
            where TSetting : class, ISettingBase<bool> =>
            new object[]
            {
                typeof(TSetting).Name,
                (Func<FakeMessagingServer, ISettingBase<bool>>)(server => { var s = Substitute.For<TSetting>(); listen(s, server); return s; }),
                sendTrue
            };

        public static IEnumerable<object[]> BoolSettingCommands()
        {
            // The same runner and log are passed to every listener in these rows.
            var (mt, log) = (Comm.MainThread, Comm.Log);
            yield return Command<IAlwaysOnVpnSetting>((s, m) => new AlwaysOnVpnSettingCommandsListener(s, mt, log, m), m => m.Command(new SetAlwaysOnVpnSettingCmd { NewValue = true }));
            yield return Command<IAreVpnNotificationsEnabledSetting>((s, m) => new AreVpnNotificationsEnabledSettingCommandsListener(s, mt, log, m), m => m.Command(new SetAreVpnNotificationsEnabledSettingCmd { NewValue = true }));
            yield return Command<IIsAutoStartEnabledSetting>((s, m) => new AutoStartEnabledSettingCommandsListener(s, mt, log, m), m => m.Command(new SetIsAutoStartEnabledSettingCmd { NewValue = true }));
            yield return Command<IIsKillSwitchEnabledSetting>((s, m) => new IsKillSwitchEnabledSettingCommandsListener(s, mt, log, m), m => m.Command(new SetIsKillSwitchEnabledSettingCmd { NewValue = true }));
            yield return Command<ILanAccessSetting>((s, m) => new LanAccessSettingSettingCommandsListener(s, mt, log, m), m => m.Command(new SetIsLanAccessEnabledSettingCmd { NewValue = true }));
            yield return Command<IThreatBlockSetting>((s, m) => new ThreatBlockSettingCommandsListener(s, mt, log, m), m => m.Command(new SetIsThreatBlockEnabledSettingCmd { NewValue = true }));
            // The auto-connect listener takes three settings. This row puts the substitute under
            // test in the app-start position and fresh substitutes in the other two, so only the
            // checked setting can receive the overwrite.
            yield return Command<IIsAppStartAutoConnectEnabledSetting>((s, m) => new AutoConnectSettingsCommandsListener(s, Substitute.For<IIsWiFiAutoConnectEnabledSetting>(), Substitute.For<IAutoConnectToGatewayByIdentifierSetting>(), mt, log, m),
                m => m.Command(new SetAppStartAutoConnectSettingCmd { NewValue = true }));
            // Builds the same listener with the substitute in the Wi-Fi position, so the two rows
            // together cover both switch commands it handles.
            yield return Command<IIsWiFiAutoConnectEnabledSetting>((s, m) => new AutoConnectSettingsCommandsListener(Substitute.For<IIsAppStartAutoConnectEnabledSetting>(), s, Substitute.For<IAutoConnectToGatewayByIdentifierSetting>(), mt, log, m),
                m => m.Command(new SetWiFiAutoConnectSettingCmd { NewValue = true }));
        }

        [Theory]
        [MemberData(nameof(BoolSettingCommands))]
        public async Task SwitchCommandOverwritesItsSetting(string setting, Func<FakeMessagingServer, ISettingBase<bool>> listen, Func<FakeMessagingServer, Task> sendTrue)
        {
            var server = new FakeMessagingServer();
            // The listener must be subscribed before the command is sent, because
            // FakeMessagingServer looks up handlers only at send time.
            var domainSetting = listen(server);

            await sendTrue(server);

            // Every switch command reaches its domain setting as one Overwrite call, with the new
            // value and false.
            await domainSetting.Received(1).Overwrite(true, false);
        }

        [Fact]
        public async Task ValueCommandsReachTheirSettings()
        {
            var server = new FakeMessagingServer();
            var gateway = Substitute.For<IAutoConnectToGatewayByIdentifierSetting>();
            var trusted = Substitute.For<ITrustedNetworksSetting>();
            var favorites = Substitute.For<IFavoriteGatewaysSetting>();
            var smartAccess = Substitute.For<ISmartAccessOnlineSettings>();
            // Only the gateway substitute is checked from this listener; the two switch settings
            // are fresh substitutes that receive nothing.
            _ = new AutoConnectSettingsCommandsListener(Substitute.For<IIsAppStartAutoConnectEnabledSetting>(), Substitute.For<IIsWiFiAutoConnectEnabledSetting>(), gateway, Comm.MainThread, Comm.Log, server);
            _ = new TrustedWiFiSettingsCommandsListener(trusted, Comm.MainThread, Comm.Log, server);
            _ = new FavoriteGatewaysSettingCommandsListener(favorites, Comm.MainThread, Comm.Log, server);
            _ = new SmartAccessCommandsListener(smartAccess, Comm.MainThread, Comm.Log, server);

            await server.Command(new SetAutoConnectGatewaySettingCmd { GatewayId = "gw-1" });
            await server.Command(new AddTrustedNetworkCmd { Ssid = "home" });
            await server.Command(new RemoveTrustedNetworkCmd { Ssid = "cafe" });
            await server.Command(new OverwriteFavoriteGatewaysSettingCmd { NewValue = new List<string> { "gw-2" } });
            await server.Command(new SetSmartAccessDnsNameCmd { NewValue = "laptop" });

            await gateway.Received(1).Overwrite("gw-1");
            await trusted.Received(1).Add("home");
            await trusted.Received(1).Remove("cafe");
            // Arg.Is matches the favourites list by its content, so the check holds whether or not
            // the listener passes the same list instance.
            await favorites.Received(1).Overwrite(Arg.Is<List<string>>(l => l.Single() == "gw-2"));
            await smartAccess.Received(1).Overwrite("laptop");
        }

        /// <summary>
        /// Every contract protocol and conflict reaches the domain as the member of the same name, and the
        /// conflict the domain finds comes back the same way.
        /// </summary>
        [Fact]
        public async Task VpnProtocolQueryAndCommandMapEveryMemberByName()
        {
            var server = new FakeMessagingServer();
            var setting = Substitute.For<IVpnProtocolSetting>();
            _ = new VpnProtocolSettingCommandsListener(setting, Comm.MainThread, Comm.Log, server);

            // Combines every contract selection with every domain conflict, so one listener and
            // one substitute are driven through the full grid of pairs.
            foreach (var selection in Enum.GetValues<ContractSelection>())
            foreach (var conflict in Enum.GetValues<DomainConflict>())
            {
                // The Returns setup is replaced on each pass. The query for this selection
                // therefore answers the conflict of the current pass.
                setting.GetConflict(Enum.Parse<DomainSelection>(selection.ToString())).Returns(conflict);

                var answer = await server.Query<GetVpnProtocolChangeConflictQuery, ContractConflict>(new GetVpnProtocolChangeConflictQuery { VpnProtocolSettingSelection = selection });
                // The query's answer goes straight back in the command, as the app would send it.
                // The conflict must therefore survive the trip from domain to contract and back.
                await server.Command(new SetVpnProtocolSettingCmd { NewValue = selection, ProtocolChangeConflict = answer });

                // The values are compared by name, because the contract and domain conflict enums
                // are separate types.
                Assert.Equal(conflict.ToString(), answer.ToString());
                // Each selection and conflict pair occurs only once in the grid, so Received(1)
                // holds for every pair even though the substitute accumulates calls.
                await setting.Received(1).SetVpnProtocol(Enum.Parse<DomainSelection>(selection.ToString()), conflict, false);
            }
        }

        /// <summary>
        /// Builds one adapter theory row from three parts. The first is the outgoing message type's
        /// name, as the label. The second is a call that creates the adapter on the given client
        /// and hands it the event. The third is the expected message type.
        /// </summary>
        private static object[] Event<TEvent>(Func<IMessagingClient, IListen<TEvent>> adapter, TEvent e, Type message) =>
            new object[] { message.Name, (Func<FakeMessagingClient, Task>)(client => adapter(client).Handle(e)), message };

        public static IEnumerable<object[]> ForceableSwitchEvents()
        {
            // Each event gets true for its first two arguments. The body can then require a true
            // NewValue and a true IsForced on every message without knowing which argument feeds
            // which.
            yield return Event(c => new AlwaysOnVpnEnabledChangedEventAdapter(c), new AlwaysOnVpnEnabledChangedEvent(true, true, false), typeof(Msg.AlwaysOnVpnEnabledChangedEvent));
            yield return Event(c => new AutoStartEnabledChangedEventAdapter(c), new AutoStartEnabledChangedEvent(true, true, false), typeof(Msg.AutoStartEnabledChangedEvent));
            yield return Event(c => new IsKillSwitchEnabledChangedEventAdapter(c), new IsKillSwitchEnabledChangedEvent(true, true, false), typeof(Msg.IsKillSwitchEnabledChangedEvent));
            yield return Event(c => new LanAccessSettingChangedEventAdapter(c), new LanAccessSettingChangedEvent(true, true, false), typeof(Msg.LanAccessSettingChangedEvent));
            yield return Event(c => new ThreatBlockSettingChangedEventAdapter(c), new ThreatBlockSettingChangedEvent(true, true, false), typeof(Msg.ThreatBlockSettingChangedEvent));
            yield return Event(c => new ThreatProtectSettingChangedEventAdapter(c), new ThreatProtectSettingChangedEvent(true, true, false), typeof(Msg.ThreatProtectSettingChangedEvent));
            yield return Event(c => new AreVpnNotificationsEnabledChangedEventAdapter(c), new AreVpnNotificationsEnabledChangedEvent(true, true), typeof(Msg.AreVpnNotificationsEnabledChangedEvent));
            // One AutoConnectEventsAdapter handles both auto-connect switch events, and each goes
            // out as its own message type.
            yield return Event(c => new AutoConnectEventsAdapter(c), new IsAppStartAutoConnectEnabledChangedEvent(true, true, false), typeof(Msg.IsAppStartAutoConnectEnabledChangedEvent));
            yield return Event(c => new AutoConnectEventsAdapter(c), new IsWiFiAutoConnectEnabledChangedEvent(true, true, false), typeof(Msg.IsWiFiAutoConnectEnabledChangedEvent));
        }

        [Theory]
        [MemberData(nameof(ForceableSwitchEvents))]
        public async Task SwitchChangeGoesOutWithValueAndIsForced(string name, Func<FakeMessagingClient, Task> handle, Type message)
        {
            var client = new FakeMessagingClient();

            await handle(client);

            // dynamic reads NewValue and IsForced by name at run time, whatever the message type.
            // A message type lacking either member throws RuntimeBinderException.
            dynamic sent = Assert.Single(client.Sent);
            Assert.IsType(message, sent);
            // HasValue is checked first, so a message sent without a value fails here rather than
            // on reading Value.
            Assert.True(sent.NewValue.HasValue);
            Assert.True(sent.NewValue.Value);
            // The row name is the assertion message, so a failure shows which message lost its
            // forced flag.
            Assert.True(sent.IsForced, name);
        }

        /// <summary>
        /// Joined as the program joins it, the auto-start setting hears the organisation's settings: from
        /// then on its changes go out, and a forced auto-launch wins.
        /// </summary>
        [Fact]
        public async Task AutoStartChangesGoOutOnceCentralizedSettingsArrive()
        {
            // Resolves the real event bus and auto-start setting from ServiceContainer, with only
            // IMainThread replaced by the shared runner; disposing the service at the end of the
            // test releases them.
            using var service = new ServiceContainer(b => b.RegisterInstance(Comm.MainThread).As<IMainThread>());
            var events = service.Container.Resolve<IEvents>();
            var setting = service.Container.Resolve<IIsAutoStartEnabledSetting>();
            // The recorder subscribes to AutoStartEnabledChangedEvent before anything is
            // published, so it sees every change from the first arrival on.
            var changes = new Recorder<AutoStartEnabledChangedEvent>(events);
            // Publishes centralized settings with auto-launch enabled; isEnforced decides whether
            // the organisation forces it.
            Task Arrive(bool isEnforced) => events.Publish(new UserCentralizedSettingsChangedEvent(
                new UserCentralizedSettings { AutoLaunch = new BoolSetting { IsEnforced = isEnforced, Enabled = true } }, true));

            await Arrive(isEnforced: false);
            await setting.Overwrite(false);
            await Arrive(isEnforced: true);

            // Traced in order: the first arrival turns auto-start on, unforced (True/False). The
            // local Overwrite(false) then goes out, unforced (False/False). The enforced arrival
            // turns it back on as forced (True/True), overriding the local choice.
            Assert.Equal(new[] { "True/False", "False/False", "True/True" }, changes.Got.Select(c => $"{c.NewValue.Value}/{c.IsForced}"));
        }

        [Fact]
        public async Task ValueSettingChangesGoOutAsTheirMessages()
        {
            var client = new FakeMessagingClient();
            // One SmartAccess adapter handles both its DNS-name event and the centralized settings
            // event, and each produces a different message.
            var smartAccess = new SmartAccessSettingChangedEventAdapter(client);

            await new FavoriteGatewaysSettingChangedEventAdapter(client).Handle(new FavoriteGatewaysSettingChangedEvent(new List<string> { "gw-1" }, false));
            await smartAccess.Handle(new SmartAccessDnsNameChangedEvent(new SmartAccessInfo { SmartAccessName = "laptop", SmartAccessFqdn = "laptop.org.example" }, true));
            // Only the SmartAccess part of the centralized settings is filled in; the resulting
            // message reports whether it is enabled.
            await smartAccess.Handle(new UserCentralizedSettingsChangedEvent(new UserCentralizedSettings { SmartAccess = new BoolSetting { Enabled = true } }, true));
            await new WiFiChangedEventAdapter(client).Handle(new CurrentWiFiStatusChangedEvent("home", true));
            // Local trusted SSIDs and remote Wi-Fi entries travel separately: the local list goes
            // out as NewValue and the remote entries' SSIDs as RemoteWiFiSsids.
            await new AutoConnectEventsAdapter(client).Handle(new AutoConnectTrustedNetworksChangedEvent(
                new TrustedNetworksInfo(new[] { "home" }, new[] { new RemoteWiFiInfo { Ssid = "office" } }, true), true, false));
            // Two domain VPN technologies, which below must go out under the same names and in the
            // same order.
            await new DisabledVpnProtocolsChangedEventAdapter(client).Handle(new DisabledVpnProtocolsChangedEvent(new[] { VpnTechnology.OpenTcp, VpnTechnology.ValsaLia }));

            Assert.Equal("gw-1", Assert.IsType<Msg.FavoriteGatewaysSettingChangedEvent>(client.Sent[0]).NewValue.Value.Single());
            var dns = Assert.IsType<Msg.SmartAccess.SmartAccessDnsNameChangedEvent>(client.Sent[1]);
            Assert.Equal(("laptop", "laptop.org.example", true), (dns.NewValue.Value.SmartAccessName, dns.NewValue.Value.SmartAccessFqdn, dns.IsForced));
            Assert.True(Assert.IsType<Msg.SmartAccess.SmartAccessRemoteSettingChangedEvent>(client.Sent[2]).SmartAccessEnabled);
            var wifi = Assert.IsType<Msg.WiFiChangedEvent>(client.Sent[3]);
            Assert.Equal(("home", true), (wifi.NewValue.Value, wifi.IsTrusted));
            var trusted = Assert.IsType<Msg.AutoConnectTrustedNetworksChangedEvent>(client.Sent[4]);
            Assert.Equal(("home", "office"), (trusted.NewValue.Value.Single(), trusted.RemoteWiFiSsids.Single()));
            Assert.Equal(new[] { "OpenTcp", "ValsaLia" }, Assert.IsType<Msg.DisabledVpnProtocolsChangedEvent>(client.Sent[5]).NewValue.Select(t => t.ToString()));
        }

        [Fact]
        public async Task EveryDomainProtocolSelectionGoesOutUnderItsName()
        {
            var client = new FakeMessagingClient();
            var adapter = new VpnProtocolSettingChangedEventAdapter(client);

            // Sends one event per domain selection, then one with no value, so the last message
            // shows how an empty selection goes out.
            foreach (var selection in Enum.GetValues<DomainSelection>())
                await adapter.Handle(new VpnProtocolSettingChangedEvent(selection, true));
            await adapter.Handle(new VpnProtocolSettingChangedEvent(Option<DomainSelection>.None));

            var sent = client.Sent.Cast<Msg.VpnProtocolSettingChangedEvent>().ToList();
            // SkipLast(1) drops the valueless message. The rest must list every domain selection
            // name in declaration order.
            Assert.Equal(Enum.GetNames<DomainSelection>(), sent.SkipLast(1).Select(m => m.NewValue.Value.ToString()));
            // A None selection goes out as a message whose NewValue has no value, not as some
            // default member.
            Assert.False(sent.Last().NewValue.HasValue);
        }

        /// <summary>
        /// The failure kind follows the setting that failed: the auto-start setting gets its own
        /// kind, while the LAN access setting falls under Other.
        /// </summary>
        [Theory]
        [InlineData(true, Msg.FailedToActualizeSettingWithoutUserInteractionEvent.FailedActionType.IsAutoStartEnabledSetting)]
        [InlineData(false, Msg.FailedToActualizeSettingWithoutUserInteractionEvent.FailedActionType.Other)]
        public async Task FailedSettingGoesOutWithItsKindAndError(bool isAutoStart, Msg.FailedToActualizeSettingWithoutUserInteractionEvent.FailedActionType expected)
        {
            var client = new FakeMessagingClient();
            // The cast to ISettingBase gives both branches of the conditional the same type.
            var sender = isAutoStart ? (ISettingBase)Substitute.For<IIsAutoStartEnabledSetting>() : Substitute.For<ILanAccessSetting>();
            // The error itself does not travel in the message; it goes out as its ToString text,
            // which is compared below.
            var error = Comm.Remote<CalsaTra.Domain.Exceptions.RemoteError.DefaultRemoteException>(7);

            await new FailedToActualizeSettingWithoutUserInteractionEventAdapter(client).Handle(new FailedToActualizeSettingWithoutUserInteractionEvent(sender, error));

            var sent = Assert.IsType<Msg.FailedToActualizeSettingWithoutUserInteractionEvent>(Assert.Single(client.Sent));
            Assert.Equal((expected, error.ToString()), (sent.FailedAction, sent.ExceptionToString));
        }

        /// <summary>
        /// The app gets the unacknowledged forced settings wrapped, and sends the same wrappers back; the
        /// domain then receives the same changes.
        /// </summary>
        [Fact]
        public async Task NotAcknowledgedSettingsGoOutAndComeBackAsAcknowledged()
        {
            var client = new FakeMessagingClient();
            var server = new FakeMessagingServer();
            var acknowledgement = Substitute.For<ISettingsAcknowledgement>();
            IForceableSettingChangedEvent[] received = null;
            // Arg.Do copies the acknowledged events into an array as the call happens, so the
            // assertions see exactly what the listener passed on.
            acknowledgement.Acknowledge(Arg.Do<IEnumerable<IForceableSettingChangedEvent>>(a => received = a.ToArray()));
            _ = new SettingsAcknowledgementCommandsListener(acknowledgement, Comm.MainThread, Comm.Log, server);

            // Four forced changes with alternating values go out wrapped in a single message.
            await new NotAcknowledgedForceableSettingsChangedEventAdapter(client).Handle(new NotAcknowledgedForceableSettingsChangedEvent(new IForceableSettingChangedEvent[]
            {
                new AlwaysOnVpnEnabledChangedEvent(true, true, false),
                new LanAccessSettingChangedEvent(false, true, false),
                new ThreatBlockSettingChangedEvent(true, true, false),
                new ThreatProtectSettingChangedEvent(false, true, false),
            }));
            var sent = Assert.IsType<Msg.NotAcknowledgedForceableSettingsChangedEvent>(Assert.Single(client.Sent));
            // The wrappers the app received are sent back unchanged as the acknowledged list,
            // which closes the round trip.
            await server.Command(new AcknowledgeSettingsChangeCmd { AcknowledgedSettings = sent.NotAcknowledgedEvents });

            // The concrete types and their order survive the trip.
            Assert.Equal(new[] { typeof(AlwaysOnVpnEnabledChangedEvent), typeof(LanAccessSettingChangedEvent), typeof(ThreatBlockSettingChangedEvent), typeof(ThreatProtectSettingChangedEvent) },
                received.Select(e => e.GetType()));
            // Each value comes back through NonGenericNewValue, true and false alternating as
            // sent, and every event keeps IsForced.
            Assert.Equal(new object[] { true, false, true, false }, received.Select(e => e.NonGenericNewValue));
            Assert.All(received, e => Assert.True(e.IsForced));
        }
    }
}
