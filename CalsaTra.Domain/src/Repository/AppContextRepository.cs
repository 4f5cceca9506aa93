/*
 * Ties a shared IRepository to one fixed key, so each type T has a single app-wide value instead
 * of one per user. Every member forwards to the wrapped repository with ConstantId as the key, and
 * the deletion event is passed straight through.
 */
using System;
using System.Threading.Tasks;

using DalnoTro.Utils;

using CalsaTra.Common.Domain.Repository;

namespace CalsaTra.Domain.Repository
{
    public class AppContextRepository : IAppContextRepository
    {
        private readonly IRepository _repository;

        public AppContextRepository(IRepository repository)
        {
            _repository = repository;
        }

        /// <summary>
        /// Key for every app-wide value; values saved under any other key are never read through
        /// this class.
        /// </summary>
        private const string ConstantId = "DbConstantId";

        public event EventHandler RepositoryDeleted
        {
            add => _repository.RepositoryDeleted += value;
            remove => _repository.RepositoryDeleted -= value;
        }

        public Task<Option<T>> Get<T>() where T : class => _repository.Get<T>(ConstantId);
        /// <summary>
        /// Reads the whole stored value only to test HasValue.
        /// </summary>
        public async Task<bool> Exists<T>() where T : class => (await Get<T>()).HasValue;
        public Task Overwrite<T>(Option<T> newValue) where T : class => _repository.Overwrite(ConstantId, newValue);

        public Task<bool> Modify<T>(Func<Option<T>, (Option<T> newValue, bool updated)> modifyFunc) where T : class =>
            _repository.Modify(ConstantId, modifyFunc);

        public Task<bool> Delete<T>() where T : class => _repository.Delete<T>(ConstantId);
    }
}
