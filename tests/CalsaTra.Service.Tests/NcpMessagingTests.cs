/*
 * Runs the service's pipe messaging server against an app end built straight from the pipe
 * library, over real named pipes. Each test instance draws fresh GUID-based pipe names so that
 * runs do not meet each other's pipes. InitializeAsync builds both ends crosswise, starts the
 * server and leaves the app host running in the background until DisposeAsync stops the server and
 * cancels the host.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using BrareVan.Communication.Pipes;
using BrareVan.Communication.Pipes.PubSub;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Service.Communication.NcpAdapter;
using CalsaTra.ServiceContracts.AppLifecycle;
using CalsaTra.ServiceContracts.User.AppMessages;
using NSubstitute;
using Void = DalnoTro.Utils.Void;

namespace CalsaTra.Service.Tests
{
    /// <summary>The service's pipe classes against an app end built from the pipe library, each end with its own pipe name.</summary>
    public class NcpMessagingTests : IAsyncLifetime
    {
        /// <summary>
        /// Each app query gives up after ten seconds.
        /// </summary>
        private static readonly QueryOptions Options = new(TimeSpan.FromSeconds(10));
        private readonly PipePublicName _appPipe = new("app-" + Guid.NewGuid().ToString("N"));
        private readonly PipePublicName _servicePipe = new("svc-" + Guid.NewGuid().ToString("N"));
        private readonly CancellationTokenSource _cts = new();
        private PipeEnd _app, _service;
        private NcpMessagingServer _server;

        public async Task InitializeAsync()
        {
            // Each end serves its own name and calls the other, so the two ends are made with
            // their names swapped.
            _service = PipeEnd.Make(_servicePipe, _appPipe);
            _app = PipeEnd.Make(_appPipe, _servicePipe);
            _server = new NcpMessagingServer(_service.Server, _service.Host, _service.Endpoint, _service.Endpoint, Substitute.For<ILog>());
            await _server.StartAsync(CancellationToken.None);
            // The host task is not awaited. It runs until _cts is cancelled in DisposeAsync.
            _ = _app.Host.ExecuteAsync(_cts.Token);
        }

        public async Task DisposeAsync()
        {
            await _server.StopAsync(CancellationToken.None);
            _cts.Cancel();
        }

        [Fact]
        public async Task App_query_and_command_get_the_service_handlers_replies()
        {
            var started = 0;
            _server.Subscribe<VerifyTotpQuery, List<string>>(q => Task.FromResult(new List<string> { "code " + q.VerificationCode }));
            // Interlocked keeps the count right even if the handler runs on a thread other than
            // the test's.
            _server.Subscribe<AppStartedEvent>(_ => Task.FromResult(Interlocked.Increment(ref started)));

            var reply = await _app.Endpoint.Query<VerifyTotpQuery, List<string>>(new VerifyTotpQuery { VerificationCode = "123456" }, Options, CancellationToken.None);
            // The command is sent as a query with a Void reply. The count is asserted right after
            // the reply, so the test relies on the reply arriving after the handler ran.
            await _app.Endpoint.Query<AppStartedEvent, Void>(new AppStartedEvent(), Options, CancellationToken.None);

            Assert.Equal(new[] { "code 123456" }, reply);
            Assert.Equal(1, started);
        }
    }
}
