/*
 * Exercises EventsBroker with a recording log and a main thread that runs work inline. Listener
 * implements IListen for a class, that class's base class and an interface, so one published
 * DerivedEvent shows which handler types the broker matches. VipListener adds IVipListen and a 50
 * ms delay to show ordering, and FailingListener shows how handler faults travel. xUnit builds a
 * new instance per test, so each test starts with an empty queue, log and running main thread.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;

namespace CalsaTra.Common.Domain.Tests
{
    public class EventsBrokerTests
    {
        private interface ITagged { }
        private class BaseEvent { }
        private class DerivedEvent : BaseEvent, ITagged { }

        private class Listener : IListen<DerivedEvent>, IListen<BaseEvent>, IListen<ITagged>
        {
            private readonly ConcurrentQueue<string> _calls;
            private readonly string _name;
            private readonly int _delayMs;
            public Listener(ConcurrentQueue<string> calls, string name = "regular", int delayMs = 0)
            {
                _calls = calls; _name = name; _delayMs = delayMs;
            }
            public Task Handle(DerivedEvent e) => Record("derived");
            public Task Handle(BaseEvent e) => Record("base");
            public Task Handle(ITagged e) => Record("tagged");
            /// <summary>
            /// The delay comes before the enqueue, so the queue records the order in which handlers
            /// finish, not the order in which they start.
            /// </summary>
            private async Task Record(string what)
            {
                await Task.Delay(_delayMs);
                _calls.Enqueue($"{_name}:{what}");
            }
        }

        private class VipListener : Listener, IVipListen
        {
            public VipListener(ConcurrentQueue<string> calls) : base(calls, "vip", 50) { }
        }

        private class FailingListener : IListen<BaseEvent>
        {
            public Task Handle(BaseEvent e) => Task.FromException(new InvalidOperationException("boom"));
        }

        private readonly ConcurrentQueue<string> _calls = new ConcurrentQueue<string>();
        private readonly RecordingLog _log = new RecordingLog();
        private readonly InlineMainThread _mainThread = new InlineMainThread();

        private EventsBroker CreateBroker() => new EventsBroker(_mainThread, _log);

        [Fact]
        public async Task Publish_ReachesSubscriberOncePerMatchingTypeAndStopsAfterUnsubscribe()
        {
            var broker = CreateBroker();
            var listener = new Listener(_calls);
            // Subscribing the same listener twice is expected to deliver each matching handler
            // only once.
            broker.Subscribe(listener);
            broker.Subscribe(listener);

            await broker.Publish(new DerivedEvent());
            // The calls are sorted before comparing because the three handlers may finish in any
            // order. A DerivedEvent matches the handler for its own class, its base class and its
            // interface.
            Assert.Equal(new[] { "regular:base", "regular:derived", "regular:tagged" }, _calls.OrderBy(c => c));

            _calls.Clear();
            broker.Unsubscribe(listener);
            await broker.Publish(new DerivedEvent());
            Assert.Empty(_calls);
        }

        [Fact]
        public async Task Publish_VipListenersFinishBeforeRegularOnesStart()
        {
            var broker = CreateBroker();
            broker.Subscribe(new Listener(_calls));
            broker.Subscribe(new VipListener(_calls));

            await broker.Publish(new BaseEvent());

            // The calls are compared without sorting: the VIP listener takes 50 ms yet is expected
            // to come first, so the broker must await the VIP handlers before starting the regular
            // ones.
            Assert.Equal(new[] { "vip:base", "regular:base" }, _calls);
        }

        [Fact]
        public async Task Publish_HandlerFaultPropagatesUnlessIgnored()
        {
            var broker = CreateBroker();
            broker.Subscribe(new FailingListener());

            // With Publish, the handler's exception is expected to reach the caller.
            await Assert.ThrowsAsync<InvalidOperationException>(() => broker.Publish(new BaseEvent()));

            // PublishAndForget returns without awaiting the handlers, so the test waits 100 ms and
            // then looks for the error the broker logs, naming the listener and the event type.
            broker.PublishAndForget(new BaseEvent());
            await Task.Delay(100);
            Assert.Contains(_log.Lines, l => l.StartsWith("error FailingListener threw exception while handling BaseEvent"));
        }

        [Fact]
        public async Task Publish_SkipsAndWarnsWhenMainThreadCannotTakeWork()
        {
            var broker = CreateBroker();
            broker.Subscribe(new Listener(_calls));
            // InlineMainThread now returns a null task for async work. The broker is expected to
            // treat that as refused work: no handler runs and a warning is logged.
            _mainThread.Running = false;

            await broker.Publish(new BaseEvent());

            Assert.Empty(_calls);
            Assert.Contains(_log.Lines, l => l.StartsWith("warn Couldn't publish message"));
        }
    }
}
