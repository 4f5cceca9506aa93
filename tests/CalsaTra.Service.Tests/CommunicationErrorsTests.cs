/*
 * Checks how errors thrown by domain code behind a command listener reach the app. Listeners
 * register their handlers with FakeMessagingServer. Its Command and Query methods look up the
 * handler by message type and call it directly, so a test drives a listener the way an incoming
 * app message would. Comm holds the main-thread runner, a substitute log and a helper that builds
 * remote-error exceptions, all shared by the test classes. One test expects a contract exception
 * whose pipe text starts with the domain error's name or code. The other expects a command run by
 * the safely runner to complete normally.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Common.Domain.MainThread;
using CalsaTra.Domain.Api;
using CalsaTra.Domain.Exceptions.RemoteError;
using CalsaTra.Domain.Gateways;
using CalsaTra.Service.Communication.AppMessagesHandling;
using CalsaTra.Service.Communication.Gateways.Listeners;
using CalsaTra.Service.Communication.LoginFlow.Listeners;
using CalsaTra.Service.Communication.ServiceEvents;
using CalsaTra.ServiceContracts.Gateways;
using CalsaTra.ServiceContracts.LoginFlow.AppMessages;
using CalsaTra.ServiceContracts.Messaging;
using NSubstitute;

namespace CalsaTra.Service.Tests
{
    /// <summary>
    /// Captures the handlers listeners register, one per message type, and calls them as the pipe does.
    /// </summary>
    public sealed class FakeMessagingServer : IMessagingServer
    {
        /// <summary>
        /// Holds one handler per message type. Dictionary.Add throws on a second registration for
        /// the same type, so two listeners subscribing to one message fail when the second is
        /// constructed.
        /// </summary>
        private readonly Dictionary<Type, Delegate> _handlers = new();

        public void Subscribe<T>(Func<T, Task> handleFunc) => _handlers.Add(typeof(T), handleFunc);

        public void Subscribe<T, R>(Func<T, Task<R>> handleFunc) where T : IAppQueryRequest<R> => _handlers.Add(typeof(T), handleFunc);

        /// <summary>
        /// The cast recovers the delegate stored by Subscribe. A message type with no registered
        /// handler throws KeyNotFoundException here instead of being ignored.
        /// </summary>
        public Task Command<T>(T cmd) => ((Func<T, Task>)_handlers[typeof(T)])(cmd);

        /// <summary>
        /// R cannot be inferred from the query argument, so callers name both type arguments, as in
        /// Query&lt;SomeQuery, SomeAnswer&gt;(...).
        /// </summary>
        public Task<R> Query<T, R>(T query) where T : IAppQueryRequest<R> => ((Func<T, Task<R>>)_handlers[typeof(T)])(query);
    }

    public sealed class FakeMessagingClient : IMessagingClient
    {
        /// <summary>
        /// Records each sent message in send order, so tests can check both the type and the
        /// position of every message.
        /// </summary>
        public List<IServiceMessage> Sent { get; } = new();

        public Task Send<T>(T message) where T : IServiceMessage
        {
            Sent.Add(message);
            return Task.CompletedTask;
        }
    }

    internal static class Comm
    {
        /// <summary>
        /// Created once and shared by every test that passes Comm.MainThread and Comm.Log into a
        /// listener or container.
        /// </summary>
        public static readonly IMainThread MainThread = new InlineMainThread();
        public static readonly ILog Log = Substitute.For<ILog>();

        /// <summary>The text the pipe hands to the app for a handler's exception.</summary>
        public static string PipeText(Exception e) => $"{e.GetType().Name}: {e.Message}";

        /// <summary>
        /// Creates a RemoteErrorException subclass through reflection, with fixed arguments apart
        /// from the error code and a callback that does nothing. The six arguments must fit a
        /// public constructor of T, or CreateInstance throws MissingMethodException.
        /// </summary>
        public static T Remote<T>(int? errorCode) where T : RemoteErrorException =>
            (T)Activator.CreateInstance(typeof(T), "failed", 400, errorCode, "failed", null, (Action<string, Exception>)((_, _) => { }));
    }

    public class CommunicationErrorsTests
    {
        /// <summary>
        /// Each row pairs a domain error with the start of the text the app should see. Specific
        /// error types show up under their own names. The default remote error with code 401 shows
        /// up as the base type name followed by its code.
        /// </summary>
        public static TheoryData<Exception, string> DomainErrors => new()
        {
            { Comm.Remote<DeviceLimitReachedException>(1), "DeviceLimitReachedException" },
            { Comm.Remote<InvalidMultiFactorTokenException>(2), "InvalidMultiFactorTokenException" },
            { Comm.Remote<InvalidMultiFactorSetupTokenException>(3), "InvalidMultiFactorSetupTokenException" },
            { Comm.Remote<InvalidPhoneNumberException>(4), "InvalidPhoneNumberException" },
            { Comm.Remote<InvalidVerificationCodeException>(5), "InvalidVerificationCodeException" },
            { Comm.Remote<DefaultRemoteException>(401), "RemoteErrorException: ErrorCode 401" },
        };

        /// <summary>
        /// A domain error of a command reaches the app as the contract type it matches by name; a remote
        /// error carries its code in the form the app parses.
        /// </summary>
        [Theory]
        [MemberData(nameof(DomainErrors))]
        public async Task DomainErrorOfACommandGoesToTheAppAsItsContractException(Exception domainError, string expectedPipeText)
        {
            var authApi = Substitute.For<IAuthenticationApi>();
            // ReturnsForAnyArgs makes the SMS call fail with this row's error, whatever
            // cancellation token the listener passes.
            authApi.SendMfaSms(default).ReturnsForAnyArgs(Task.FromException(domainError));
            var server = new FakeMessagingServer();
            // The listener is kept only for its side effect: its constructor subscribes its
            // handlers on the server.
            _ = new MfaCommandsListener(authApi, Comm.MainThread, Comm.Log, server);

            // ThrowsAnyAsync also accepts subclasses of ServerHandledException, because each
            // domain error maps to its own contract type.
            var thrown = await Assert.ThrowsAnyAsync<ServiceContracts.Exceptions.ServerHandledException>(() => server.Command(new SendMfaSmsCmd()));

            // StartsWith only checks the prefix, so any message text after the type name or code
            // does not affect the result.
            Assert.StartsWith(expectedPipeText, Comm.PipeText(thrown));
        }

        /// <summary>
        /// Commands run with the "safely" runner swallow the domain error, so the app gets a normal reply.
        /// </summary>
        [Fact]
        public async Task SafelyRunCommandSwallowsTheDomainError()
        {
            var gateways = Substitute.For<IGateways>();
            // The force refresh fails with a remote error, code 500, that would escape the command
            // if the runner did not swallow it.
            gateways.ForceRefresh(default).ReturnsForAnyArgs(Task.FromException(Comm.Remote<DefaultRemoteException>(500)));
            var server = new FakeMessagingServer();
            _ = new GatewaysCommandsListener(gateways, Comm.MainThread, Comm.Log, server);

            // No exception assertion is made here; if the error escaped, this await would throw
            // and fail the test.
            await server.Command(new GatewaysForceRefreshCmd());

            // Confirms the failing call really happened, so the normal reply cannot come from the
            // call being skipped.
            await gateways.ReceivedWithAnyArgs(1).ForceRefresh(default);
        }
    }
}
