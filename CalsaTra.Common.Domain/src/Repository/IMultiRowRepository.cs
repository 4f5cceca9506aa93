/*
 * Repository for entities keyed by their IId identifier. It supports filtered reads into a
 * dictionary, deletion by ids that returns a count, bulk overwrite, and modification of either a
 * filtered set or one entity by id.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace CalsaTra.Common.Domain.Repository {
	public interface IMultiRowRepository {
		Task<Dictionary<TKey, T>> Get<TKey, T>(Expression<Func<T, bool>> whereClause = null) where T : class, IId<TKey>;
		Task<int> Delete<TKey, T>(params TKey[] ids) where T : class, IId<TKey>;
		Task Overwrite<TKey, T>(params T[] newValues) where T : class, IId<TKey>;
		Task Modify<TKey, T>(Expression<Func<T, bool>> whereClause, Func<Dictionary<TKey, T>, T[]> modifyFunc) where T : class, IId<TKey>;
		Task Modify<TKey, T>(TKey id, Func<T, T> modifyFunc) where T : class, IId<TKey>;
	}
}
