using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using BrareVan.Communication.Pipes;
using BrareVan.Communication.Pipes.Client;
using BrareVan.Communication.Pipes.Encryption;
using BrareVan.Communication.Pipes.PubSub;
using BrareVan.Communication.Pipes.Server;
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
using Microsoft.Extensions.Logging.Abstractions;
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
        private readonly PipePublicName _appPipe = new("app-" + Guid.NewGuid().ToString("N"));
        private readonly PipePublicName _servicePipe = new("svc-" + Guid.NewGuid().ToString("N"));
        private readonly RecordingEvents _appEvents = new();
        private readonly ILog _log = Substitute.For<ILog>();
        private End _app, _service;
        private AppMessagingServer _appServer;
        private ServiceMessagingServer _serviceServer;

        private sealed record End(KeyStorage Keys, ClientStreamPool Pool, PipeEndpoint Endpoint, NamedPipeServer Server, PipeHost Host);

        private static End MakeEnd(PipePublicName own, PipePublicName peer)
        {
            var keys = new KeyStorage();
            var pool = new ClientStreamPool(keys, NullLoggerFactory.Instance);
            var endpoint = new PipeEndpoint(new[] { peer }, pool, NullLoggerFactory.Instance);
            var server = new NamedPipeServer(own);
            return new End(keys, pool, endpoint, server, new PipeHost(server, endpoint, keys, NullLoggerFactory.Instance));
        }

        public async Task InitializeAsync()
        {
            _service = MakeEnd(_servicePipe, _appPipe);
            _app = MakeEnd(_appPipe, _servicePipe);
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

        private static string Plain(SecureString s)
        {
            var p = Marshal.SecureStringToGlobalAllocUnicode(s);
            try { return Marshal.PtrToStringUni(p); } finally { Marshal.ZeroFreeGlobalAllocUnicode(p); }
        }

        [Fact]
        public async Task Password_login_and_logout_reach_the_services_login_listener()
        {
            var user = Substitute.For<ServiceUser>();
            string password = null;
            user.Login("org", "ann", Arg.Do<SecureString>(s => password = Plain(s)), Arg.Any<CancellationToken>()).Returns(Task.CompletedTask);
            var cipher = new MessageCipher();
            _ = new UserLoginCommandsListener(user, Substitute.For<IOAuthExchangeTokenSetter>(), new InlineMainThread(), _log, _serviceServer,
                new NcpDataUnprotect(_service.Keys, cipher, _service.Pool, _appPipe, _log));
            var client = new Infra.ServiceCommunication.NcpMessagingClient(new PublicPipeWrapper(_servicePipe), _app.Endpoint,
                new QueryOptions(TimeSpan.FromSeconds(10)), _appEvents, _log);
            var loginFlow = new LoginFlowAdapter(client, new NcpDataProtect(_app.Keys, cipher, _app.Pool, _servicePipe));
            var secret = new SecureString();
            foreach (var c in "s3cret") secret.AppendChar(c);

            await loginFlow.Login("org", "ann", secret);
            await loginFlow.Logout();

            Assert.Equal("s3cret", password);
            await user.Received(1).Logout(false);
        }

        [Fact]
        public async Task Service_login_event_reaches_the_app_as_its_domain_event()
        {
            _ = new UserLoggedInEventMapper(_appEvents, _appServer);

            await new ServiceMessagingClient(_service.Endpoint, _log).Send(new ServiceUserLoggedInEvent { OrganizationId = "org", IsLoginOnline = true });

            var loggedIn = Assert.IsType<UserLoggedInEvent>(_appEvents.Take());
            Assert.Equal(("org", true), (loggedIn.OrganizationId, loggedIn.IsLoginOnline));
        }

        [Fact]
        public async Task Service_monitor_sees_the_service_pipe_go_and_come_back()
        {
            var monitor = new NcpPipeDiscoveryServiceMonitor(
                new NcpPipeDiscoveryServiceMonitor.Options(_servicePipe.Name, TimeSpan.FromMilliseconds(50)), _appEvents, _log);
            monitor.Start();

            await _serviceServer.StopAsync(CancellationToken.None);
            var failure = Assert.IsType<ServiceFailureEvent>(_appEvents.Take());
            await _serviceServer.StartAsync(CancellationToken.None);
            var running = _appEvents.Take();
            monitor.Stop();

            Assert.False(failure.IsServiceRunning);
            Assert.IsType<ServiceIsRunningEvent>(running);
        }
    }

    internal sealed class RecordingEvents : IEvents
    {
        private readonly BlockingCollection<object> _published = new();

        public Task Publish(object message, bool ignoreExceptions = false)
        {
            _published.Add(message);
            return Task.CompletedTask;
        }

        public object Take() => _published.TryTake(out var message, 10000) ? message : throw new TimeoutException();

        public void Subscribe(IListen subscriber) { }

        public void Unsubscribe(IListen subscriber) { }
    }

    internal sealed class InlineMainThread : IMainThread
    {
        public Task InvokeAsync(Action action) { action(); return Task.CompletedTask; }
        public Task<T> InvokeAsync<T>(Func<T> func) => Task.FromResult(func());
        public Task InvokeAsync(Func<Task> func) => func();
        public Task<R> InvokeAsync<R>(Func<Task<R>> func) => func();
        public void ScheduleInEventQueue(Action action) => action();
    }
}
