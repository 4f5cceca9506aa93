/*
 * Test doubles for the infrastructure API tests: a fixed device, a backend handler that records
 * requests and replays queued replies, and a harness that puts the service's real handler chain
 * and token storage in front of that backend. A test queues replies on Harness.Backend, asks Make
 * for an API client, calls it, then inspects Harness.Last or Backend.Requests. One harness passes
 * the same repository, token storage and event recorder to every client it makes, so state written
 * by one call is seen by the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DalnoTro.ClientApiSdk;
using DalnoTro.ClientApiSdk.Extensions.Authentication;
using DalnoTro.ClientApiSdk.Extensions.Custom;
using DalnoTro.ClientApiSdk.Extensions.Exceptions;
using DalnoTro.ClientApiSdk.Extensions.TokensStorage;
using CalsaTra.Common.Domain.Os;
using CalsaTra.Common.Domain.Repository;
using CalsaTra.Domain.DeviceId;
using CalsaTra.Domain.Repository;
using CalsaTra.Infrastructure.Api.Extensions;
using CalsaTra.Infrastructure.Api.Handlers;
using CalsaTra.Infrastructure.Api.Models;

namespace CalsaTra.Infrastructure.Tests
{
    /// <summary>
    /// Passed twice to the handlers factory, once as OS info and once as device id; every value is
    /// a constant.
    /// </summary>
    public class Device : IOsInfo, IDeviceId
    {
        public string FriendlyName => "Test OS";
        public string Version => "10.0.1";
        public int Major => 10;
        public int? Build => 1;
        public int? Revision => 0;
        public string Get() => "device-1";
    }

    public record Sent(string Method, string Uri, string Body, HttpRequestMessage Request);

    /// <summary>
    /// The backend: records each request and answers with the queued replies (200 "{}" when none
    /// is queued); every reply says it expires in one hour.
    /// </summary>
    public class Backend : HttpClientHandler
    {
        public readonly List<Sent> Requests = new();
        private readonly Queue<(HttpStatusCode, string)> _replies = new();

        public Backend Reply(string json, HttpStatusCode status = HttpStatusCode.OK)
        {
            _replies.Enqueue((status, json));
            return this;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // The body is read here so the recorded request can be inspected after the call; it is
            // null when the request has no content.
            var body = request.Content == null ? null : await request.Content.ReadAsStringAsync(cancellationToken);
            Requests.Add(new Sent(request.Method.Method, request.RequestUri.ToString(), body, request));
            // Replies are dequeued in the order queued; once the queue is empty, every request
            // gets 200 with '{}'.
            var (status, json) = _replies.Count > 0 ? _replies.Dequeue() : (HttpStatusCode.OK, "{}");
            var response = new HttpResponseMessage(status) { RequestMessage = request, Content = new StringContent(json, Encoding.UTF8, "application/json") };
            response.Headers.Date = new DateTimeOffset(2026, 1, 2, 3, 0, 0, TimeSpan.Zero);
            // Expires is the fixed Date plus one hour, so a client that derives a lifetime from
            // these two headers gets exactly one hour whatever the real time is.
            response.Content.Headers.Expires = response.Headers.Date.Value.AddHours(1);
            return response;
        }
    }

    /// <summary>
    /// The handler chain the service builds (B2BHandlersFactory) in front of the test backend.
    /// </summary>
    public class TestHandlersFactory : ICustomHandlersFactory
    {
        private readonly B2BHandlersFactory _factory;
        private readonly Backend _backend;

        public TestHandlersFactory(B2BHandlersFactory factory, Backend backend)
        {
            _factory = factory;
            _backend = backend;
        }

        /// <summary>
        /// Requests pass through the service's own delegating handlers and end at the test backend
        /// instead of the network.
        /// </summary>
        public HttpClientHandler CreateFinalMessageHandler() => _backend;
        public IEnumerable<DelegatingHandler> CreateCustomHandlers() => _factory.CreateCustomHandlers();
    }

    /// <summary>
    /// Builds API clients the way the service's container does: each constructor parameter is
    /// given by its type.
    /// </summary>
    public class Harness
    {
        /// <summary>
        /// Two option sets for the handlers factory that differ only in their last two flags; Make
        /// uses WithoutRetry when none is given.
        /// </summary>
        public static readonly B2BHandlersFactory.Options WithoutRetry = new(true, true, false, false, true);
        public static readonly B2BHandlersFactory.Options ForAuthentication = new(true, true, false, true, false);

        public readonly Backend Backend = new();
        public readonly RecordingEvents Events = new();
        public readonly IAppContextRepository Repository = new CalsaTra.Domain.Repository.AppContextRepository(new MemoryRepository());
        public readonly MfaSetupTokenStorage MfaSetupTokenStorage = new();
        public readonly TokensStorageExtension Tokens;
        public readonly Configuration Configuration = new("", "https://auth.test", "https://api.test");

        /// <summary>
        /// Set in the constructor because a field initializer cannot read the Repository and Events
        /// fields.
        /// </summary>
        public Harness() => Tokens = new TokensStorageExtension(Repository, Events);

        public T Make<T>(B2BHandlersFactory.Options options = null)
        {
            var log = new NullLog();
            var device = new Device();
            var factory = new TestHandlersFactory(new B2BHandlersFactory("", log, log, log, log, new Clock(), MfaSetupTokenStorage,
                Tokens, new Version(1, 2, 3, 4), device, device, options ?? WithoutRetry), Backend);
            var map = new B2BExceptionMapExtension(log);
            var refresh = new TokensRefreshExtension<TokensWith2Fa>(Configuration, Tokens, map, factory);
            // Candidate arguments, matched by type in this order: each parameter takes the first
            // object assignable to it, and a parameter that no object fits makes First throw.
            var given = new object[] { Configuration, Tokens, refresh, map, factory, log, new Clock() };
            // Single throws unless the client type has exactly one public constructor.
            var ctor = typeof(T).GetConstructors().Single();
            return (T)ctor.Invoke(ctor.GetParameters()
                .Select(p => given.First(g => p.ParameterType.IsInstanceOfType(g)))
                .ToArray());
        }

        public Sent Last => Backend.Requests.Last();
    }
}
