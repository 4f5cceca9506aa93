/*
 * Async store addressed by type T alone, with values wrapped in Option<T>, plus a
 * RepositoryDeleted event.
 */
using DalnoTro.Utils;
using System;
using System.Threading.Tasks;

namespace CalsaTra.Repository
{
    public interface IAppContextRepository
    {
        event EventHandler RepositoryDeleted;

        public Task<Option<T>> Get<T>()
            where T : class;

        public Task<bool> Exists<T>()
            where T : class;

        public Task Overwrite<T>(Option<T> newValue)
            where T : class;

        /// <summary>
        /// modifyFunc receives the current Option&lt;T&gt; and returns a replacement
        /// Option&lt;T&gt; together with a bool.
        /// </summary>
        public Task<bool> Modify<T>(Func<Option<T>, (Option<T>, bool)> modifyFunc)
            where T : class;

        public Task<bool> Delete<T>()
            where T : class;
    }
}
