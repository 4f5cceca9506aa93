/*
 * Contract for components that run asynchronous work when the application shuts down.
 */
using System.Threading.Tasks;

namespace CalsaTra.Common.Domain.Boot
{
	public interface IActOnShutDown {
		Task Act();
	}
}
