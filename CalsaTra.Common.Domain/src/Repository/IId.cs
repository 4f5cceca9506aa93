/*
 * Exposes an entity's identifier, the key used by multi-row repositories.
 */
namespace CalsaTra.Common.Domain.Repository {
	public interface IId<out T> {
		T Id { get; }
	}
}
