/*
 * Keeps expiring per-user data in the user settings and cache repository, using the refresh loop
 * from ExpiringDataRefresh<T>. When the user logs out, it clears the last data, disables
 * scheduling and stops the timer.
 */
using System.Threading.Tasks;
using CalsaTra.Common.Domain.DateTime;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Repository;
using CalsaTra.Domain.Timer;
using CalsaTra.Domain.User.Events;
using DalnoTro.Utils;

namespace CalsaTra.Domain.Api
{
    public abstract class ExpiringUserDataRefresh<T> : ExpiringDataRefresh<T>, IListen<UserLoggedOutEvent> where T : new()
    {
        private readonly IUserSettingsAndCacheRepository _userRepository;

        protected ExpiringUserDataRefresh(
            IEvents events,
            ITimer timer,
            IUserSettingsAndCacheRepository userRepository,
            ILog log,
            IDateTime dateTime) : base(events, timer, log, dateTime)
        {
            _userRepository = userRepository;
        }

        protected override Task<Option<Expiring<T>>> GetFromRepository()
        {
            return _userRepository.Get<Expiring<T>>();
        }

        protected override void OverwriteInRepository(Option<Expiring<T>> newValue)
        {
            _userRepository.Overwrite(newValue);
        }

        /// <summary>
        /// Virtual: an override that skips the base call keeps refreshing after logout. A later
        /// load call turns refreshing back on.
        /// </summary>
        public virtual Task Handle(UserLoggedOutEvent e)
        {
            return SyncTask.Run(() =>
            {
                StopRefreshing();
            });
        }
    }
}
