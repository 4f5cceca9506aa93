/*
 * Wraps IRepository so that each stored type has a single record, always addressed by the fixed
 * key ConstantId. Every method forwards to the matching repository call with that key. The wrapper
 * also logs the repository's inaccessible-file reports as warnings.
 */
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Common.Domain.Repository;
using System;
using System.Threading.Tasks;

namespace CalsaTra.Service.Domain.Repository
{
    /// <summary>
    /// Created to save some calls to get repository,
    /// for cases where you need to save one object only to DB
    /// </summary>
    public class RepositoryWithDefaultKey : IRepositoryWithDefaultKey
    {
        /// <summary>
        /// Shared by every type T; Get&lt;A&gt; and Get&lt;B&gt; pass the same key and differ only
        /// in the type argument given to IRepository.
        /// </summary>
        private const string ConstantId = "DbConstantId";

        private readonly IRepository _repository;
        private readonly ILog _log;

        public RepositoryWithDefaultKey(IRepository repository, ILog log)
        {
            _repository = repository;
            _log = log;

            _repository.RepositoryInaccessible += OnRepositoryInaccessible;
        }

        public Task<Option<T>> Get<T>() where T : class
        {
            return _repository.Get<T>(ConstantId);
        }

        public Task<bool> Delete<T>() where T : class
        {
            return _repository.Delete<T>(ConstantId);
        }

        public Task Overwrite<T>(Option<T> newValue) where T : class
        {
            return _repository.Overwrite(ConstantId, newValue);
        }

        public Task<bool> Modify<T>(Func<Option<T>, (Option<T>, bool)> modifyFunc) where T : class
        {
            return _repository.Modify(ConstantId, modifyFunc);
        }

        private void OnRepositoryInaccessible(object sender, string e)
        {
            // The event argument holds the file names, which are logged as the message with a null
            // exception.
            _log.Warn(e, null);
        }
    }
}
