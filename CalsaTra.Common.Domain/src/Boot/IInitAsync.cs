/*
 * Contract for asynchronous initialisation, with a flag saying whether app start must wait for it.
 */
using System.Threading.Tasks;

namespace CalsaTra.Common.Domain.Boot
{
	public interface IInitAsync {
		Task Init();
		bool InitMustBeAwaitedBeforeAppStart { get; }
	}
}
