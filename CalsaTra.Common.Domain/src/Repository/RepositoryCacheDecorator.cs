/*
 * Wraps another IRepository and caches Get results per (id, type) pair, including None results, so
 * repeated reads skip the wrapped store. Delete, Overwrite and Modify evict that pair and then
 * forward the call. Every operation, reads included, holds one AsyncLock for its whole duration,
 * so a read cannot refill the cache from the wrapped store while a write is in progress. Events
 * and Dispose pass straight through.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalnoTro.Utils;

namespace CalsaTra.Common.Domain.Repository {
	public class RepositoryCacheDecorator : IRepository {
		private readonly IRepository _decorated;

		private readonly Dictionary<(string key, Type type), object> _cache
			= new Dictionary<(string key, Type type), object>();

		private readonly AsyncLock _lock = new AsyncLock();

		public RepositoryCacheDecorator(IRepository decorated) {
			_decorated = decorated;
		}

		public event EventHandler<string> RepositoryInaccessible {
			add => _decorated.RepositoryInaccessible += value;
			remove => _decorated.RepositoryInaccessible -= value;
		}

		public event EventHandler RepositoryDeleted {
			add => _decorated.RepositoryDeleted += value;
			remove => _decorated.RepositoryDeleted -= value;
		}

		public async Task<Option<T>> Get<T>(string id) where T : class {
			using (await _lock.LockAsync()) {
				var tuple = (id, typeof(T));
				var option = _cache.TryGetValue(tuple, out object os)
					             ? os
					             : _cache[tuple] = await _decorated.Get<T>(id);

				// The cast holds because each key's entry is only stored by Get<T> with that same
				// T, since the type is part of the key.
				return (Option<T>)option;
			}
		}

		public async Task<bool> Delete<T>(string id) where T : class {
			using (await _lock.LockAsync()) {
				_cache.Remove((id, typeof(T)));

				return await _decorated.Delete<T>(id);
			}
		}

		public async Task Overwrite<T>(string id, Option<T> newValue) where T : class {
			using (await _lock.LockAsync()) {
				_cache.Remove((id, typeof(T)));
				await _decorated.Overwrite(id, newValue);
			}
		}

		public async Task<bool> Modify<T>(string id, Func<Option<T>, (Option<T>, bool)> modifyFunc) where T : class {
			using (await _lock.LockAsync()) {
				_cache.Remove((id, typeof(T)));

				return await _decorated.Modify(id, modifyFunc);
			}
		}

		public Task Dispose() {
			return _decorated.Dispose();
		}
	}
}
