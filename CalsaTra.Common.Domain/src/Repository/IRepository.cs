/*
 * Single-value store keyed by string id and type, returning Option results. Modify reads, changes
 * and writes through a function that returns the new value and a flag, and events report
 * inaccessibility and deletion.
 */
using System;
using System.Threading.Tasks;
using DalnoTro.Utils;

namespace CalsaTra.Common.Domain.Repository {
	public interface IRepository {
		event EventHandler<string> RepositoryInaccessible;
		event EventHandler RepositoryDeleted;
		Task<Option<T>> Get<T>(string id) where T : class;
		Task<bool> Delete<T>(string id) where T : class;
		Task Overwrite<T>(string id, Option<T> newValue) where T : class;
		Task<bool> Modify<T>(string id, Func<Option<T>, (Option<T>, bool)> modifyFunc) where T : class;
		Task Dispose();
	}
}
