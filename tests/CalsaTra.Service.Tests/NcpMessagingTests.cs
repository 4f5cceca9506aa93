using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BrareVan.Communication.Pipes;
using BrareVan.Communication.Pipes.Client;
using BrareVan.Communication.Pipes.Encryption;
using BrareVan.Communication.Pipes.PubSub;
using BrareVan.Communication.Pipes.Server;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Service.Communication.NcpAdapter;
using CalsaTra.ServiceContracts.AppLifecycle;
using CalsaTra.ServiceContracts.LoginFlow.ServiceMessages;
using CalsaTra.ServiceContracts.Messaging;
using CalsaTra.ServiceContracts.Settings.ServiceMessages;
using CalsaTra.ServiceContracts.User.AppMessages;
using Microsoft.Extensions.Logging.Abstractions;
using NSubstitute;
using Void = DalnoTro.Utils.Void;

namespace CalsaTra.Service.Tests
{
    /// <summary>The service's pipe classes against an app end built from the pipe library, each end with its own pipe name.</summary>
    public class NcpMessagingTests : IAsyncLifetime
    {
        private static readonly QueryOptions Options = new(TimeSpan.FromSeconds(10));
        private readonly PipePublicName _appPipe = new("app-" + Guid.NewGuid().ToString("N"));
        private readonly PipePublicName _servicePipe = new("svc-" + Guid.NewGuid().ToString("N"));
        private readonly CancellationTokenSource _cts = new();
        private readonly BlockingCollection<IServiceMessage> _appReceived = new();
        private End _app, _service;
        private NcpMessagingServer _server;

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
            _server = new NcpMessagingServer(_service.Server, _service.Host, _service.Endpoint, _service.Endpoint, Substitute.For<ILog>());
            await _server.StartAsync(CancellationToken.None);
            _app.Endpoint.Subscribe<IsKillSwitchEnabledChangedEvent>(e => Received(e));
            _app.Endpoint.Subscribe<UserLoggedOutEvent>(e => Received(e));
            _app.Endpoint.Subscribe<ServiceStartedEvent>(e => Received(e));
            _ = _app.Host.ExecuteAsync(_cts.Token);
        }

        public async Task DisposeAsync()
        {
            await _server.StopAsync(CancellationToken.None);
            _cts.Cancel();
        }

        private Task Received(IServiceMessage message)
        {
            _appReceived.Add(message);
            return Task.CompletedTask;
        }

        private List<IServiceMessage> Take(int count) =>
            Enumerable.Range(0, count).Select(_ => _appReceived.TryTake(out var m, 10000) ? m : throw new TimeoutException()).ToList();

        [Fact]
        public async Task App_query_and_command_get_the_service_handlers_replies()
        {
            var started = 0;
            _server.Subscribe<VerifyTotpQuery, List<string>>(q => Task.FromResult(new List<string> { "code " + q.VerificationCode }));
            _server.Subscribe<AppStartedEvent>(_ => Task.FromResult(Interlocked.Increment(ref started)));

            var reply = await _app.Endpoint.Query<VerifyTotpQuery, List<string>>(new VerifyTotpQuery { VerificationCode = "123456" }, Options, CancellationToken.None);
            await _app.Endpoint.Query<AppStartedEvent, Void>(new AppStartedEvent(), Options, CancellationToken.None);

            Assert.Equal(new[] { "code 123456" }, reply);
            Assert.Equal(1, started);
        }

        [Fact]
        public async Task Service_events_reach_the_app()
        {
            var client = new NcpMessagingClient(_service.Endpoint, Substitute.For<ILog>());
            await client.Send(new IsKillSwitchEnabledChangedEvent { IsForced = false });
            await client.Send(new UserLoggedOutEvent());
            await client.Send(new ServiceStartedEvent());
            Assert.Equal(new[] { typeof(IsKillSwitchEnabledChangedEvent), typeof(UserLoggedOutEvent), typeof(ServiceStartedEvent) },
                Take(3).Select(m => m.GetType()));
        }

        [Fact]
        public void Secret_protected_by_the_app_is_unprotected_by_the_service()
        {
            var cipher = new MessageCipher();
            using (var lease = _app.Pool.TryEnter(_servicePipe))
            {
                var protectedBytes = _app.Keys.WithSharedKey(lease.PipeConnected.Stream.ForeignProcessId.Value, key => cipher.Encrypt(Encoding.UTF8.GetBytes("s3cret"), key));
                var unprotect = new NcpDataUnprotect(_service.Keys, cipher, _service.Pool, _appPipe, Substitute.For<ILog>());

                Assert.Equal("s3cret", Encoding.UTF8.GetString(unprotect.Unprotect(protectedBytes)));
            }
        }
    }
}
