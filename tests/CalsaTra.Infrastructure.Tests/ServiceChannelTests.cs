/*
 * Tests that a channel fault raised during a call does not close the proxy before that call
 * returns. The nested EngineChannel gives ServiceChannelBase a substitute proxy through
 * CreateChannel and exposes Ping through the base's Invoke. Two reset events hold the fake call
 * open so that the fault lands while it is still running.
 */
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using CalsaTra.Infrastructure.ServiceChannel;
using NSubstitute;

namespace CalsaTra.Infrastructure.Tests
{
    /// <summary>The shared channel that the service clients call through.</summary>
    public class ServiceChannelTests
    {
        public interface IEngineService
        {
            int Ping();
        }

        private class EngineChannel : ServiceChannelBase<IEngineService>
        {
            /// <summary>
            /// The substitute implements both interfaces, so the test can cast it to raise Faulted
            /// and watch Close.
            /// </summary>
            public readonly IEngineService Proxy = Substitute.For<IEngineService, ICommunicationObject>();

            public EngineChannel() : base(new RecordingEvents(), new RecordingLog(), Substitute.For<ISharedDelayQueue>())
            {
            }

            public Task<int> Ping() => Invoke(s => s.Ping());

            protected override SafeChannel<IEngineService> CreateChannel() => new SafeChannel<IEngineService>(Proxy);
        }

        [Fact]
        public async Task A_fault_during_a_running_call_leaves_its_channel_open_until_the_call_returns()
        {
            var engine = new EngineChannel();
            var channel = (ICommunicationObject)engine.Proxy;
            using var inCall = new ManualResetEventSlim();
            using var release = new ManualResetEventSlim();
            var closedDuringCall = false;
            engine.Proxy.Ping().Returns(_ =>
            {
                inCall.Set();
                release.Wait();
                return 7;
            });
            // This is set only if Close comes before release, that is, while the call is still
            // blocked.
            channel.When(c => c.Close()).Do(_ => closedDuringCall |= !release.IsSet);

            var call = Task.Run(engine.Ping);
            inCall.Wait();
            // State reads Faulted before the event is raised, so anything that checks State on
            // Faulted sees the fault.
            channel.State.Returns(CommunicationState.Faulted);
            channel.Faulted += Raise.Event();
            release.Set();

            Assert.Equal(7, await call);
            Assert.False(closedDuringCall);
        }
    }
}
