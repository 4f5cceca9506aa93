/*
 * Lists the stored identifiers for entities of a given type.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CalsaTra.Common.Domain.Repository {
	public interface IIdRepository {
		Task<List<string>> GetIds<T>() where T : class;
	}
}
