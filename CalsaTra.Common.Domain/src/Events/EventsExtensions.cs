/*
 * Fire-and-forget publish that logs and swallows listener exceptions.
 */
namespace CalsaTra.Common.Domain.Events {
	public static class EventsExtensions {
		public static void PublishAndForget(this IEvents events, object message) {
			events.Publish(message, ignoreExceptions: true);
		}
	}
}
