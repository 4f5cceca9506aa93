/*
 * Builds a small Autofac container with the event auto-subscription and log modules and checks two
 * wiring rules. A listener resolved from a lifetime scope receives published events only while
 * that scope lives. A component that takes an ILog gets one whose context is its own class name,
 * while a bare ILog resolve has no context. Each test builds its own container, so subscriptions
 * do not carry over between tests.
 */
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Autofac;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Common.Domain.MainThread;
using CalsaTra.Common.Infra.Boot.Modules;

namespace CalsaTra.Common.Infra.Tests
{
    public class BootTests
    {
        public class Ping { }

        public class PingListener : IListen<Ping>
        {
            public PingListener(ILog log) => Log = log;
            public ILog Log { get; }
            public ConcurrentQueue<Ping> Received { get; } = new ConcurrentQueue<Ping>();
            /// <summary>
            /// Only records the event, so the test can count deliveries afterwards.
            /// </summary>
            public Task Handle(Ping e) { Received.Enqueue(e); return Task.CompletedTask; }
        }

        private static IContainer Build()
        {
            var builder = new ContainerBuilder();
            builder.RegisterModule(new EventAggregationAutoSubscriptionModule()).RegisterModule(new LogWireModule());
            builder.RegisterType<RecordingLog>().As<ILog>();
            // Single instances mean every scope publishes through, and subscribes to, the same
            // broker.
            builder.RegisterType<InlineMainThread>().As<IMainThread>().SingleInstance();
            builder.RegisterType<EventsBroker>().As<IEvents>().SingleInstance();
            // Per-scope lifetime ties the listener to the scope that resolved it; the test expects
            // its subscription to end with that scope.
            builder.RegisterType<PingListener>().AsSelf().InstancePerLifetimeScope();
            return builder.Build();
        }

        [Fact]
        public async Task ResolvedListener_IsSubscribedUntilItsScopeEnds()
        {
            using var container = Build();
            var events = container.Resolve<IEvents>();
            PingListener listener;

            using (var scope = container.BeginLifetimeScope())
            {
                listener = scope.Resolve<PingListener>();
                await events.Publish(new Ping());
                Assert.Single(listener.Received);
            }

            // Published after the scope is disposed; the count stays at one, so the disposed
            // listener no longer received events.
            await events.Publish(new Ping());
            Assert.Single(listener.Received);
        }

        [Fact]
        public void LogWireModule_GivesEachComponentAnOwnLogNamedAfterIt()
        {
            using var container = Build();

            // The listener is resolved from the root container; its constructor log is expected to
            // carry the class name as context.
            var log = (RecordingLog)container.Resolve<PingListener>().Log;

            Assert.Equal(nameof(PingListener), log.Context);
            // A plain ILog resolve has no owning component, so its context stays null.
            Assert.Null(((RecordingLog)container.Resolve<ILog>()).Context);
        }
    }
}
