/*
 * Keeps the posture rules for the current user on top of ExpiringUserDataRefresh. Rules are
 * fetched from the rules API and announced as one flattened list in DspRulesChangedEvent.
 * Centralized settings switch the feature on and off. Disabling stops refreshing and publishes an
 * empty rules option. Enabling loads the cached rules and expires them when the load reports
 * failure.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.DateTime;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Api;
using CalsaTra.Domain.Api.Models.DeviceSecurityPosture;
using CalsaTra.Domain.Repository;
using CalsaTra.Domain.Timer;
using ITimer = CalsaTra.Domain.Timer.ITimer;
using CalsaTra.Domain.User.Events;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.User;

namespace CalsaTra.Domain.DeviceSecurityPosture
{
    public class DspRules : ExpiringUserDataRefresh<DspRulesResponse>, IDspRules,
        IListen<UserCentralizedSettingsChangedEvent>
    {
        private readonly IDspRulesApi _dspRulesApi;

        /// <summary>
        /// Null until settings arrive and again after logout, so the first settings event always
        /// acts, even when DSP is disabled.
        /// </summary>
        private bool? _isDspEnabled;

        public DspRules(IEvents events, ITimer timer, IUserSettingsAndCacheRepository userRepository,
            IDspRulesApi dspRulesApi, ILog log, IDateTime dateTime)
            : base(events, timer, userRepository, log, dateTime)
        {
            _dspRulesApi = dspRulesApi;
        }

        public Task ForceRefresh(CancellationToken cancellationToken)
        {
            return LoadFromApi(cancellationToken);
        }

        public async Task Handle(UserCentralizedSettingsChangedEvent e)
        {
            // Repeated settings with the same flag are ignored.
            if (_isDspEnabled == e.UserCentralizedSettings.DeviceSecurityPosture.Enabled)
            {
                return;
            }

            _isDspEnabled = e.UserCentralizedSettings.DeviceSecurityPosture.Enabled;
            if (_isDspEnabled == false)
            {
                StopRefreshing();
                Events.PublishAndForget(new DspRulesChangedEvent(Option<IEnumerable<DspRule>>.None));
            }
            else
            {
                // When the repository load reports failure, the data is expired instead.
                if (!await LoadFromRepository(e.IsFetchedOnline))
                {
                    await Handle(new ExpireDataCmd<DspRulesResponse>());
                }
            }
        }

        public override async Task Handle(UserLoggedOutEvent e)
        {
            _isDspEnabled = null;
            await base.Handle(e);
        }

        /// <summary>
        /// Relies on the Equals of DspRulesResponse. A null on one side counts as changed, while
        /// two nulls count as unchanged.
        /// </summary>
        protected override bool HasChanged(DspRulesResponse lastKnown, DspRulesResponse newData)
        {
            return !Equals(lastKnown, newData);
        }
        protected override object CreateDataChangedEvent(DspRulesResponse data, bool isFetchedOnline)
        {
            return new DspRulesChangedEvent(Flat(data));
        }

        protected override async Task<Expiring<DspRulesResponse>> Get(CancellationToken cancellationToken)
        {
            return await _dspRulesApi.GetRules(cancellationToken);
        }

        private static List<DspRule> Flat(DspRulesResponse data)
        {
            // The order is string, boolean, version, then array-element criteria; empty groups add
            // nothing.
            return data.StringCriteria.Concat(data.BooleanCriteria).Concat(data.VersionCriteria).Concat(data.ArrayElementCriteria).ToList();
        }
    }
}
