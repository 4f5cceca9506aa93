/*
 * Scopes the shared repository to the current user by using the user id as the storage key. Every
 * operation first checks that SetUser has stored a non-blank id. Without one, it logs a warning
 * and returns None, false or a completed task instead of touching the store.
 */
using System;
using System.Threading.Tasks;

using DalnoTro.Utils;

using CalsaTra.Common.Domain.Log;
using CalsaTra.Common.Domain.Repository;

namespace CalsaTra.Domain.Repository
{
    public class UserSettingsAndCacheRepository : IUserSettingsAndCacheRepository
    {
        private readonly IRepository _repository;
        private readonly ILog _log;
        private string? _currentUserId;

        public UserSettingsAndCacheRepository(IRepository repository, ILog log)
        {
            _repository = repository;
            _log = log;
        }

        /// <summary>
        /// Applies to all later calls; values saved under an earlier id stay stored under that id.
        /// </summary>
        public void SetUser(string userId) => _currentUserId = userId;

        /// <summary>
        /// Returns None rather than throwing, so a missing user looks the same to callers as a
        /// missing value.
        /// </summary>
        public Task<Option<T>> Get<T>() where T : class => IsCurrentUserIdSet<T>()
            ? _repository.Get<T>(_currentUserId!)
            : Task.FromResult(Option<T>.None);

        public Task Overwrite<T>(Option<T> newValue) where T : class => IsCurrentUserIdSet<T>()
            ? _repository.Overwrite(_currentUserId!, newValue)
            : Task.CompletedTask;

        public Task<bool> Modify<T>(Func<Option<T>, (Option<T> newValue, bool updated)> modifyFunc) where T : class
            => IsCurrentUserIdSet<T>()
                ? _repository.Modify(_currentUserId!, modifyFunc)
                : Task.FromResult(false);

        public Task<bool> Delete<T>() where T : class => IsCurrentUserIdSet<T>()
            ? _repository.Delete<T>(_currentUserId!)
            : Task.FromResult(false);

        /// <summary>
        /// Generic only so that the warning can name the type being accessed.
        /// </summary>
        private bool IsCurrentUserIdSet<T>()
        {
            if (!string.IsNullOrWhiteSpace(_currentUserId))
            {
                return true;
            }

            _log.Warn($"Couldn't use DB for '{typeof(T).Name}', because currently there is no logged in user.");
            return false;
        }
    }
}
