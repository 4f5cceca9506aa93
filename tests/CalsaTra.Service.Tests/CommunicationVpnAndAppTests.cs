/*
 * Checks both directions of the service's communication layer. Commands raised on a fake messaging
 * server must reach substituted domain objects through listeners and mappers. Domain events and
 * domain object events must leave through adapters as contract messages on a fake messaging
 * client, in order and with their fields carried over. The last test builds a small Autofac
 * container so that the resend decorator wraps the recording client. It then checks which earlier
 * messages are replayed once the app reports that it has started.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Autofac;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.FeatureFlags;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Common.Domain.MainThread;
using CalsaTra.Common.Infra.Boot.Modules;
using CalsaTra.Domain.AlwaysOnVpn;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.AppVersioning;
using CalsaTra.Domain.Vpn;
using CalsaTra.Domain.Vpn.Models;
using CalsaTra.Service.Communication.AppLifeCycle.AppEvents;
using CalsaTra.Service.Communication.AppLifeCycle.EventsAdapters;
using CalsaTra.Service.Communication.DeviceSecurityPosture.EventsAdapters;
using CalsaTra.Service.Communication.FeatureFlags;
using CalsaTra.Service.Communication.Gateways.EventsAdapters;
using CalsaTra.Service.Communication.IpInsights;
using CalsaTra.Service.Communication.KillSwitch;
using CalsaTra.Service.Communication.Repository.EventsAdapters;
using CalsaTra.Service.Communication.ServiceEvents;
using CalsaTra.Service.Communication.ThreatProtection.EventsAdapters;
using CalsaTra.Service.Communication.Update.EventAdapters;
using CalsaTra.Service.Communication.Update.Listeners;
using CalsaTra.Service.Communication.Vpn.EventsAdapters;
using CalsaTra.Service.Communication.Vpn.Listeners;
using CalsaTra.Service.Communication.VpnStatus.EventsAdapters;
using CalsaTra.Service.Domain.Update;
using CalsaTra.ServiceContracts.AlwaysOnVpn.AppMessages;
using CalsaTra.ServiceContracts.Update.AppMessages;
using CalsaTra.ServiceContracts.Vpn.AppMessages;
using DalnoTro.Utils;
using NSubstitute;
using Contract = CalsaTra.ServiceContracts;
using IThreatProtectMalwareFoundEventRaiser = CalsaTra.Domain.ThreatProtection.ThreatProtectMalwareEventsReporting.IThreatProtectMalwareFoundEventRaiser;

namespace CalsaTra.Service.Tests
{
    public class CommunicationVpnAndAppTests
    {
        [Fact]
        public async Task VpnAndUpdateCommandsReachTheDomain()
        {
            var server = new FakeMessagingServer();
            var vpn = Substitute.For<IVpn>();
            var temporaryOff = Substitute.For<IAlwaysOnVpnTemporaryOff>();
            var updates = Substitute.For<IUpdates>();
            // The listener instances are discarded. The commands below still reach the
            // substitutes, so each listener must hook itself onto the server in its constructor.
            _ = new VpnConnectionCommandsListener(vpn, Comm.MainThread, Comm.Log, server);
            _ = new AlwaysOnVpnTemporaryOffCommandsListener(temporaryOff, Comm.MainThread, Comm.Log, server);
            _ = new UpdateCommandsListener(updates, Comm.MainThread, Comm.Log, server);

            // Each command is awaited before the next one is sent, so the calls reach the
            // substitutes in a known order.
            await server.Command(new VpnConnectCmd { GatewayId = "gw-1" });
            await server.Command(new VpnDisconnectCmd());
            await server.Command(new StartAlwaysOnVpnTemporaryOffCmd());
            await server.Command(new StartUpdateCmd());
            await server.Command(new CheckForUpdateCmd());

            // Received(1) fails on zero calls and also on two or more, so a command delivered
            // twice is caught too.
            await vpn.Received(1).Connect("gw-1");
            await vpn.Received(1).Disconnect();
            await temporaryOff.Received(1).Start();
            updates.Received(1).StartUpdate();
            updates.Received(1).CheckForUpdate();
        }

        /// <summary>
        /// Builds an attempt on gateway "gw-1" named "Office". The trailing true is read back as
        /// IsPreferredProtocol in the state test. Only the technology varies between calls.
        /// </summary>
        private static ConnectionAttemptInfo Attempt(VpnTechnology technology) => new ConnectionAttemptInfo(1, "gw-1", GatewayType.Private, "Office",
            IPAddress.Loopback, technology, "office.calsatra.example", Option<IPAddress>.None, Array.Empty<Route>(), null, true);

        /// <summary>
        /// Each state the domain publishes while connecting goes out under the contract name, and the
        /// protocol of the connection under its contract name.
        /// </summary>
        [Fact]
        public async Task VpnStateChangesGoOutAsTheirMessages()
        {
            var client = new FakeMessagingClient();
            var adapter = new VpnStateChangedEventAdapter(client);

            // Sends one Connecting message per VpnTechnology value, then one Connected and one
            // Disconnected message with no attempt. The indexes below assume four technologies,
            // which makes six messages in all.
            foreach (var technology in Enum.GetValues<VpnTechnology>())
                await adapter.Handle(new CalsaTra.Domain.Vpn.Events.VpnStateChangedEvent(VpnState.Connecting, Attempt(technology)));
            foreach (var state in new[] { VpnState.Connected, VpnState.Disconnected })
                await adapter.Handle(new CalsaTra.Domain.Vpn.Events.VpnStateChangedEvent(state, Option<ConnectionAttemptInfo>.None));

            var sent = client.Sent.Cast<Contract.Vpn.ServiceMessages.VpnStateChangedEvent>().ToList();
            // The first four messages carry the technologies in enum order. Their protocol names
            // must equal the enum names, so each value keeps its name when it is mapped.
            Assert.Equal(Enum.GetNames<VpnTechnology>(), sent.Take(4).Select(m => m.ConnectionInfo.VpnProtocol.ToString()));
            // Skip(3) starts at the last Connecting message: indexes 3, 4 and 5 give Connecting,
            // Connected and Disconnected.
            Assert.Equal(new[] { "Connecting", "Connected", "Disconnected" }, sent.Skip(3).Select(m => m.ConnectionState.ToString()));
            Assert.Equal(("gw-1", "Office", true), (sent[0].ConnectionInfo.GatewayId, sent[0].ConnectionInfo.DisplayName, sent[0].ConnectionInfo.IsPreferredProtocol));
            // Index 5 is Disconnected, which was published with Option None, so it must go out
            // with no connection info at all.
            Assert.Null(sent[5].ConnectionInfo);
        }

        [Fact]
        public async Task DeviceAndConnectionEventsGoOutAsTheirMessages()
        {
            var client = new FakeMessagingClient();
            // The Connected event is wrapped in a notify event below. The notify message must then
            // carry the same state and protocol as a direct state message would.
            var connected = new CalsaTra.Domain.Vpn.Events.VpnStateChangedEvent(VpnState.Connected, Attempt(VpnTechnology.ValsaLia));

            // Each adapter is created and used once. The client records its messages in call
            // order, which makes Sent[0] through Sent[7] follow these eight lines.
            await new LocalVpnIpChangedEventAdapter(client).Handle(new CalsaTra.Domain.Vpn.Events.LocalVpnIpChangedEvent(new VpnConnectionInfo(IPAddress.Parse("10.5.0.2"), IPAddress.Loopback, VpnTechnology.ValsaLia)));
            await new VpnStateNotifyEventAdapter(client).Handle(new CalsaTra.Domain.VpnStatus.VpnStateNotifyEvent(connected));
            // The three arguments come back as ExceptionInfo, FailedToEnable and
            // IsKillSwitchFileNotFound, in that order.
            await new KillSwitchFailedEventAdapter(client).Handle(new CalsaTra.Domain.KillSwitch.KillSwitchFailedEvent("boom", true, false));
            await new IpInsightCountryChangedEventAdapter(client).Handle(new CalsaTra.Domain.IpInsights.IpInsightCountryChangedEvent("LT", "Lithuania"));
            await new DspIsPreliminaryBlockedEventAdapter(client).Handle(new CalsaTra.Domain.DeviceSecurityPosture.DspIsPreliminaryBlockedEvent(true));
            await new DspIsBlockedChangedEventAdapter(client).Handle(new CalsaTra.Domain.DeviceSecurityPosture.DspIsBlockedChangedEvent(false));
            await new RepositoryInaccessibleEventAdapter(client).Handle(new CalsaTra.Domain.Repository.RepositoryInaccessibleEvent("db"));
            // A domain shutdown request goes out as a ShutdownAppCmd, not as an event.
            await new ShutdownAppRequestedEventAdapter(client).Handle(new CalsaTra.Domain.AppLifeCycle.ShutdownAppRequestedEvent());

            Assert.Equal("10.5.0.2", Assert.IsType<Contract.Vpn.ServiceMessages.LocalVpnIpChangedEvent>(client.Sent[0]).LocalIp);
            var notify = Assert.IsType<Contract.VpnStatus.ServiceMessages.VpnStateNotifyEvent>(client.Sent[1]).VpnStateChangedEvent;
            // The domain Connected state and ValsaLia technology map onto the contract's nested
            // State enum and its own VpnTechnology enum.
            Assert.Equal((Contract.Vpn.ServiceMessages.VpnStateChangedEvent.State.Connected, Contract.Vpn.ServiceMessages.VpnTechnology.ValsaLia), (notify.ConnectionState, notify.ConnectionInfo.VpnProtocol));
            var killSwitch = Assert.IsType<Contract.KillSwitch.KillSwitchFailedEvent>(client.Sent[2]);
            Assert.Equal(("boom", true, false), (killSwitch.ExceptionInfo, killSwitch.FailedToEnable, killSwitch.IsKillSwitchFileNotFound));
            var country = Assert.IsType<Contract.IpInsights.IpInsightCountryChangedEvent>(client.Sent[3]);
            Assert.Equal(("LT", "Lithuania"), (country.CountryCode, country.Country));
            Assert.True(Assert.IsType<Contract.DeviceSecurityPosture.ServiceMessages.DspIsPreliminaryBlockedEvent>(client.Sent[4]).NewValue);
            Assert.False(Assert.IsType<Contract.DeviceSecurityPosture.ServiceMessages.DspIsBlockedChangedEvent>(client.Sent[5]).NewValue);
            Assert.Equal("db", Assert.IsType<Contract.Repository.RepositoryInaccessibleEvent>(client.Sent[6]).FullFileNames);
            Assert.IsType<Contract.AppLifecycle.ShutdownAppCmd>(client.Sent[7]);
        }

        [Fact]
        public async Task AppShutdownCommandReachesTheDomainAsItsEvent()
        {
            var server = new FakeMessagingServer();
            var events = Substitute.For<IEvents>();
            // The mapper subscribes to the server in its constructor and republishes what it
            // receives on the events substitute.
            _ = new AppIsShuttingDownEventMapper(events, server);

            await server.Command(new Contract.AppLifecycle.AppIsShuttingDownEvent());

            // The check requires the second Publish argument to be true as well as the event type.
            await events.Received(1).Publish(Arg.Any<CalsaTra.Domain.AppLifeCycle.AppIsShuttingDownEvent>(), true);
        }

        [Fact]
        public async Task GatewaysGoOutWithTheirTypes()
        {
            var client = new FakeMessagingClient();
            // One gateway per GatewayType value, with its identifier and name set to the type's
            // name. The same list is passed as both gateway arguments below.
            var gateways = Enum.GetValues<GatewayType>().Select(t => new Gateway { Identifier = t.ToString(), Name = t.ToString(), Type = t }).ToList();

            await new GatewaysChangedEventAdapter(client).Handle(new CalsaTra.Domain.Gateways.GatewaysChangedEvent(gateways, gateways, new CalsaTra.Common.Domain.Utils.DictionaryWithFallback<Gateway>(), true));
            await new InitialGatewaysLoadFailedEventAdapter(client).Handle(new CalsaTra.Domain.Gateways.InitialGatewaysLoadFailedEvent());

            var sent = Assert.IsType<Contract.Gateways.GatewaysChangedEvent>(client.Sent[0]);
            Assert.IsType<Contract.Gateways.InitialGatewaysLoadFailedEvent>(client.Sent[1]);
            // The message's GatewaysOrderedByDistance must keep the input order and each gateway's
            // type.
            Assert.Equal(Enum.GetNames<GatewayType>(), sent.GatewaysOrderedByDistance.Select(g => g.Type.ToString()));
        }

        [Fact]
        public async Task FeatureFlagsGoOutUnderTheirNamesWithWhetherFetchedOnline()
        {
            var client = new FakeMessagingClient();
            // Every flag except None is sent, with online fetch set to true.
            var flags = Enum.GetValues<FeatureFlag>().Where(f => f != FeatureFlag.None).ToArray();

            await new FeatureFlagsChangedEventAdapter(client).Handle(new CalsaTra.Domain.FeatureFlags.FeatureFlagsChangedEvent(flags, true));

            // Assert.Single fails if the adapter sent anything besides the one message.
            var sent = Assert.IsType<Contract.FeatureFlags.FeatureFlagsChangedEvent>(Assert.Single(client.Sent));
            Assert.Equal(flags.Select(f => f.ToString()), sent.Flags.Select(f => f.ToString()));
            Assert.True(sent.IsFetchedOnline);
        }

        /// <summary>
        /// Every supportability level goes out under its name; the first one also tells the app the
        /// service has started, and only the first.
        /// </summary>
        [Fact]
        public async Task SupportabilityLevelsGoOutAndTheFirstAnnouncesTheService()
        {
            var client = new FakeMessagingClient();
            // This adapter is found by its full type name in the assembly of
            // ServiceStartedEventAdapter. It is built with the client as its only constructor
            // argument. If the name stops matching, GetType returns null and CreateInstance
            // throws.
            var levels = (IListen<AppSupportabilityInfoChangedEvent>)Activator.CreateInstance(
                typeof(ServiceStartedEventAdapter).Assembly.GetType("CalsaTra.Service.Communication.Versioning.EventsAdapters.AppSupportabilityInfoChangedEventAdapter"), client);
            var started = new ServiceStartedEventAdapter(client);

            // Both adapters receive every level. Only the level adapter may send once per level,
            // and the started adapter must send once in total.
            foreach (var level in Enum.GetValues<SupportabilityLevel>())
            {
                await levels.Handle(new AppSupportabilityInfoChangedEvent(level));
                await started.Handle(new AppSupportabilityInfoChangedEvent(level));
            }

            Assert.Equal(Enum.GetNames<SupportabilityLevel>(),
                client.Sent.OfType<Contract.AppVersioning.ServiceMessages.AppSupportabilityInfoChangedEvent>().Select(m => m.Level.ToString()));
            Assert.Single(client.Sent.OfType<Contract.AppLifecycle.ServiceStartedEvent>());
        }

        [Fact]
        public void UpdateAndMalwareEventsGoOutAsTheirMessages()
        {
            var client = new FakeMessagingClient();
            var updates = Substitute.For<IUpdates>();
            var malware = Substitute.For<IThreatProtectMalwareFoundEventRaiser>();
            _ = new UpdateEventsAdapter(updates, client);
            _ = new ThreatProtectMalwareFoundEventAdapter(malware, client);
            // An update titled "2.0" that will be forced in four hours. That time must come out as
            // WillBeForcedIn.
            var update = (new CalsaTra.Service.Domain.Update.Models.UpdateInfo { Title = "2.0" }, (TimeSpan?)TimeSpan.FromHours(4));

            // NSubstitute raises each event on the substitute. The adapters subscribed in their
            // constructors, and their messages are checked right after without waiting.
            updates.UpdateReady += Raise.Event<EventHandler<(CalsaTra.Service.Domain.Update.Models.UpdateInfo, TimeSpan?)>>(updates, update);
            // The same update is raised on request with no forced time, so its message must have a
            // null WillBeForcedIn.
            updates.UpdateReadyOnRequest += Raise.Event<EventHandler<(CalsaTra.Service.Domain.Update.Models.UpdateInfo, TimeSpan?)>>(updates, (update.Item1, (TimeSpan?)null));
            updates.UpdateStarted += Raise.Event();
            updates.NoUpdates += Raise.Event();
            updates.UpdateFailed += Raise.Event();
            malware.MalwareFound += Raise.Event<EventHandler<CalsaTra.Domain.ThreatProtection.Models.DownloadInfo>>(malware,
                new CalsaTra.Domain.ThreatProtection.Models.DownloadInfo("1", DateTimeOffset.UtcNow, "x.exe", "web", Array.Empty<CalsaTra.Domain.ThreatProtection.Models.FileScanDetails>()));

            var ready = Assert.IsType<Contract.Update.ServiceMessages.UpdateReadyEvent>(client.Sent[0]);
            Assert.Equal(("2.0", TimeSpan.FromHours(4)), (ready.UpdateInfo.Title, ready.UpdateInfo.WillBeForcedIn));
            Assert.Null(Assert.IsType<Contract.Update.ServiceMessages.UpdateReadyOnRequestEvent>(client.Sent[1]).UpdateInfo.WillBeForcedIn);
            Assert.IsType<Contract.Update.ServiceMessages.UpdateStartedEvent>(client.Sent[2]);
            Assert.IsType<Contract.Update.ServiceMessages.NoUpdatesEvent>(client.Sent[3]);
            Assert.IsType<Contract.Update.ServiceMessages.UpdateFailedEvent>(client.Sent[4]);
            Assert.IsType<Contract.ThreatProtection.ServiceMessages.ThreatProtectMalwareFoundEvent>(client.Sent[5]);
        }

        /// <summary>
        /// Wired as the service wires it, the resend decorator replays the latest message of each kind
        /// when the app reports it has started, and not the ones marked not resendable.
        /// </summary>
        [Fact]
        public async Task AppStartReplaysTheLatestMessagesToTheApp()
        {
            // pipe records what actually leaves the service. The client resolved below is the
            // decorator wrapping it.
            var pipe = new FakeMessagingClient();
            var server = new FakeMessagingServer();
            var builder = new ContainerBuilder();
            builder.RegisterModule(new EventAggregationAutoSubscriptionModule());
            builder.RegisterInstance(Comm.MainThread).As<IMainThread>();
            builder.RegisterInstance(Comm.Log).As<ILog>();
            // There is one broker instance, so the IEvents given to the mapper is the same broker
            // that the container's subscriptions use.
            builder.RegisterType<EventsBroker>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterInstance(pipe).As<IMessagingClient>();
            builder.RegisterDecorator<ResendServiceMessagingDecorator, IMessagingClient>();
            using var container = builder.Build();
            var events = container.Resolve<IEvents>();
            var client = container.Resolve<IMessagingClient>();
            _ = new AppStartedEventMapper(events, server);

            // These four sends pass straight through and fill Sent[0] to Sent[3]. The kill switch
            // message is sent twice, first not forced and then forced.
            await client.Send(new Contract.Settings.ServiceMessages.IsKillSwitchEnabledChangedEvent { IsForced = false });
            await client.Send(new Contract.Gateways.InitialGatewaysLoadFailedEvent());
            await client.Send(new Contract.Settings.ServiceMessages.IsKillSwitchEnabledChangedEvent { IsForced = true });
            await client.Send(new Contract.AppLifecycle.ServiceStartedEvent());
            // The app's start command is mapped onto the broker, which is what makes the decorator
            // replay.
            await server.Command(new Contract.AppLifecycle.AppStartedEvent());

            // The replay happens asynchronously, so the test waits up to 100 × 20 ms = 2 s for the
            // two replayed messages.
            for (var i = 0; i < 100 && pipe.Sent.Count < 6; i++)
                await Task.Delay(20);
            // After the four direct sends, only the gateway failure and one kill switch message
            // come back. The service started message is not replayed, and the kill switch message
            // is replayed once, not twice.
            Assert.Equal(new[] { "IsKillSwitchEnabledChangedEvent", "InitialGatewaysLoadFailedEvent", "IsKillSwitchEnabledChangedEvent", "ServiceStartedEvent",
                "InitialGatewaysLoadFailedEvent", "IsKillSwitchEnabledChangedEvent" }, pipe.Sent.Select(m => m.GetType().Name));
            // The replayed kill switch message at index 5 is forced, so it is the later of the two
            // sends.
            Assert.True(((Contract.Settings.ServiceMessages.IsKillSwitchEnabledChangedEvent)pipe.Sent[5]).IsForced);
        }
    }
}
