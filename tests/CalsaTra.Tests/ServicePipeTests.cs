/*
 * Connects the app's and the service's messaging classes over real pipes and checks three paths.
 * Login commands from the app must reach the service's login listener with the password decrypted,
 * and a service event must arrive at the app as the app's domain event. The service monitor must
 * also notice the service pipe stopping and starting again. InitializeAsync builds both ends and
 * starts the service server before the app server, and DisposeAsync stops both. Events reaching
 * the app collect in RecordingEvents and are read with Take.
 */
using System;
using System.Linq;
using System.Net;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using BrareVan.Communication.Pipes;
using BrareVan.Communication.Pipes.Encryption;
using BrareVan.Communication.Pipes.PubSub;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Common.Domain.MainThread;
using CalsaTra.Domain2.LoginFlow;
using CalsaTra.Domain2.Service;
using CalsaTra.Infra.LoginFlow;
using CalsaTra.Infra.LoginFlow.ServiceEventsMappers;
using CalsaTra.Infra.ServiceCommunication;
using CalsaTra.Infrastructure.User;
using CalsaTra.Service.Communication.LoginFlow.Listeners;
using CalsaTra.Service.Communication.NcpAdapter;
using NSubstitute;
using AppMessagingServer = CalsaTra.Infra.ServiceCommunication.NcpMessagingServer;
using ServiceMessagingClient = CalsaTra.Service.Communication.NcpAdapter.NcpMessagingClient;
using ServiceMessagingServer = CalsaTra.Service.Communication.NcpAdapter.NcpMessagingServer;
using ServiceUser = CalsaTra.Domain.User.IUser;
using ServiceUserLoggedInEvent = CalsaTra.ServiceContracts.LoginFlow.ServiceMessages.UserLoggedInEvent;

namespace CalsaTra.Tests
{
    /// <summary>The app's pipe classes against the service's, each end serving its own pipe name.</summary>
    public class ServicePipeTests : IAsyncLifetime
    {
        /// <summary>
        /// Random suffixes give each test instance its own pipe names, so the servers of one test
        /// never answer another's.
        /// </summary>
        private readonly PipePublicName _appPipe = new("app-" + Guid.NewGuid().ToString("N"));
        private readonly PipePublicName _servicePipe = new("svc-" + Guid.NewGuid().ToString("N"));
        private readonly RecordingEvents _appEvents = new();
        private readonly ILog _log = Substitute.For<ILog>();
        private PipeEnd _app, _service;
        private AppMessagingServer _appServer;
        private ServiceMessagingServer _serviceServer;

        public async Task InitializeAsync()
        {
            // Each end is made with its own pipe name first and the peer's second.
            _service = PipeEnd.Make(_servicePipe, _appPipe);
            _app = PipeEnd.Make(_appPipe, _servicePipe);
            _serviceServer = new ServiceMessagingServer(_service.Server, _service.Host, _service.Endpoint, _service.Endpoint, _log);
            await _serviceServer.StartAsync(CancellationToken.None);
            _appServer = new AppMessagingServer(_app.Server, _app.Host, _log, _app.Endpoint);
            await _appServer.Init();
        }

        public async Task DisposeAsync()
        {
            await _serviceServer.StopAsync(CancellationToken.None);
            await _appServer.Dispose();
        }

        [Fact]
        public async Task Password_login_and_logout_reach_the_services_login_listener()
        {
            var user = Substitute.For<ServiceUser>();
            string password = null;
            // Arg.Do copies the password out of the SecureString when Login is called, so the
            // assertion can compare plain text.
            user.Login("org", "ann", Arg.Do<SecureString>(s => password = new NetworkCredential("", s).Password), Arg.Any<CancellationToken>()).Returns(Task.CompletedTask);
            var cipher = new MessageCipher();
            // The result is discarded: the test relies on the constructor alone wiring the
            // listener to _serviceServer. Its unprotect step names the app's pipe, matching the
            // app's protect step, which names the service pipe.
            _ = new UserLoginCommandsListener(user, Substitute.For<IOAuthExchangeTokenSetter>(), new InlineMainThread(), _log, _serviceServer,
                new NcpDataUnprotect(_service.Keys, cipher, _service.Pool, _appPipe, _log));
            // The app client addresses the service by its public pipe name and uses a 10-second
            // QueryOptions setting.
            var client = new Infra.ServiceCommunication.NcpMessagingClient(new PublicPipeWrapper(_servicePipe), _app.Endpoint,
                new QueryOptions(TimeSpan.FromSeconds(10)), _appEvents, _log);
            var loginFlow = new LoginFlowAdapter(client, new NcpDataProtect(_app.Keys, cipher, _app.Pool, _servicePipe));
            var secret = new SecureString();
            foreach (var c in "s3cret") secret.AppendChar(c);

            await loginFlow.Login("org", "ann", secret);
            await loginFlow.Logout();

            Assert.Equal("s3cret", password);
            // Logout on the app side must call the service user's Logout exactly once, with false.
            await user.Received(1).Logout(false);
        }

        [Fact]
        public async Task Service_login_event_reaches_the_app_as_its_domain_event()
        {
            // Discarded like the listener above; the mapper must register with _appServer when it
            // is constructed.
            _ = new UserLoggedInEventMapper(_appEvents, _appServer);

            // A service-side client sends from the service endpoint, and the mapper must turn the
            // message into the app's own UserLoggedInEvent.
            await new ServiceMessagingClient(_service.Endpoint, _log).Send(new ServiceUserLoggedInEvent { OrganizationId = "org", IsLoginOnline = true });

            var loggedIn = Assert.IsType<UserLoggedInEvent>(_appEvents.Take());
            Assert.Equal(("org", true), (loggedIn.OrganizationId, loggedIn.IsLoginOnline));
        }

        [Fact]
        public async Task Service_monitor_sees_the_service_pipe_go_and_come_back()
        {
            // Watches the service pipe name with a 50 ms TimeSpan option.
            var monitor = new NcpPipeDiscoveryServiceMonitor(
                new NcpPipeDiscoveryServiceMonitor.Options(_servicePipe.Name, TimeSpan.FromMilliseconds(50)), _appEvents, _log);
            monitor.Start();

            // Stopping the service server removes its pipe, so the first event must be a
            // ServiceFailureEvent. Restarting must then produce a ServiceIsRunningEvent.
            await _serviceServer.StopAsync(CancellationToken.None);
            var failure = Assert.IsType<ServiceFailureEvent>(_appEvents.Take());
            await _serviceServer.StartAsync(CancellationToken.None);
            var running = _appEvents.Take();
            monitor.Stop();

            Assert.False(failure.IsServiceRunning);
            Assert.IsType<ServiceIsRunningEvent>(running);
        }
    }
}
