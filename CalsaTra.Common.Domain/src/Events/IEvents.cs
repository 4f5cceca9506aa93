/*
 * Publish/subscribe contract, plus the typed listener interface whose Handle receives each
 * message.
 */
using System.Threading.Tasks;

namespace CalsaTra.Common.Domain.Events {
	public interface IEvents {
		Task Publish(object message, bool ignoreExceptions = false);
		void Subscribe(IListen subscriber);
		void Unsubscribe(IListen subscriber);
	}
	
	public interface IListen<T> : IListen {
		Task Handle(T e);
	}
}
