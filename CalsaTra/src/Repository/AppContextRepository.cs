/*
 * Stores one application-wide value per type by sending every call to the general repository under
 * the same fixed id, so each type T has at most one entry and no caller supplies an id.
 */
using System;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Repository;

namespace CalsaTra.Repository
{
    public class AppContextRepository : IAppContextRepository
    {
        private readonly IRepository _repository;
        private const string ConstantId = "DbConstantId";

        /// <summary>
        /// Subscriptions are forwarded, so handlers attach directly to the underlying repository's
        /// event.
        /// </summary>
        public event EventHandler RepositoryDeleted
        {
            add => _repository.RepositoryDeleted += value;
            remove => _repository.RepositoryDeleted -= value;
        }

        public AppContextRepository(IRepository repository)
        {
            _repository = repository;
        }

        public Task<Option<T>> Get<T>() where T : class
        {
            return _repository.Get<T>(ConstantId);
        }

        public async Task<bool> Exists<T>() where T : class
        {
            // Loads the whole value just to test whether it is present.
            return (await Get<T>()).HasValue;
        }

        public Task Overwrite<T>(Option<T> newValue) where T : class
        {
            return _repository.Overwrite(ConstantId, newValue);
        }

        /// <summary>
        /// Delegates the read-modify-write to the repository; the function receives the current
        /// option and returns a new option together with a flag.
        /// </summary>
        public Task<bool> Modify<T>(Func<Option<T>, (Option<T>, bool)> modifyFunc)
            where T : class
        {
            return _repository.Modify(ConstantId, modifyFunc);
        }

        public Task<bool> Delete<T>() where T : class
        {
            return _repository.Delete<T>(ConstantId);
        }
    }
}
