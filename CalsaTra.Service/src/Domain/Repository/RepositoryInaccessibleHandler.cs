/*
 * Shows an OS message box listing the settings files when the repository reports them
 * inaccessible, at most once per cooldown period. The lock serializes reports, so two of them
 * cannot both pass the cooldown check. The cooldown restarts only when Show reports the box
 * closed. A false result or a MessageBoxException leaves the cooldown unchanged, so the next
 * report tries again.
 */
using CalsaTra.Common.Domain.Boot;
using CalsaTra.Common.Domain.DateTime;
using CalsaTra.Common.Domain.Repository;
using CalsaTra.Service.Domain.OsMessageBox;
using System;

namespace CalsaTra.Service.Domain.Repository
{
    public class RepositoryInaccessibleHandler : INeedToBeResolved
    {
        private readonly IRepository _repository;
        private readonly IOsMessageBox _osMessageBox;
        private readonly IDateTime _dateTime;
        private readonly TimeSpan _messagingCooldownPeriod;
        private readonly object _lockObj = new object();

        /// <summary>
        /// Defaults to DateTime.MinValue, so the first report passes the cooldown check.
        /// </summary>
        private DateTime _lastMessageShownAt;

        public RepositoryInaccessibleHandler(
            IRepository repository,
            IOsMessageBox osMessageBox,
            IDateTime dateTime,
            TimeSpan messagingCooldownPeriod
        )
        {
            _repository = repository;
            _osMessageBox = osMessageBox;
            _dateTime = dateTime;
            _messagingCooldownPeriod = messagingCooldownPeriod;

            _repository.RepositoryInaccessible += OnRepositoryInaccessible;
        }

        private void OnRepositoryInaccessible(object sender, string fullFileNames)
        {
            lock (_lockObj)
            {
                // With a 10-minute cooldown and a box closed at 12:00, reports before 12:10 are
                // dropped.
                if (_dateTime.Now < _lastMessageShownAt + _messagingCooldownPeriod) return;
                try
                {
                    var closed = _osMessageBox.Show("Can't access settings files.\nThe files are:\n" + fullFileNames);
                    if (closed) _lastMessageShownAt = _dateTime.Now;
                }
                catch (MessageBoxException) { /* prevent crash when shown through remote connection */ }
            }
        }
    }
}
