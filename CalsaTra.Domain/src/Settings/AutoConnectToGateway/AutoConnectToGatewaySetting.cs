/*
 * Holds the user's auto-connect gateway choice. It is stored as GatewayData with an Id and an
 * Identifier, and exposed as Option<Gateway>. Turning a stored value into a Gateway needs the
 * gateway list, so lookups wait on a TaskCompletionSource until the first GatewaysChangedEvent
 * supplies it. Later events resolve the chosen Identifier again and notify. Clearing the setting
 * drops the list and resets the wait. Reading from the repository first runs a one-time step that
 * copies the flat AutoConnectToGatewayId into the nested GatewayData and records that step in
 * DbMigrations.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using DalnoTro.Utils;

using CalsaTra.Domain.Api.Models;
using System.Linq.Expressions;
using CalsaTra.Domain.Gateways;
using CalsaTra.Domain.Repository;
using CalsaTra.Domain.User.Events;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Common.Domain.Utils;

namespace CalsaTra.Domain.Settings.AutoConnectToGateway
{
    public class AutoConnectToGatewaySetting
        : ForceableSettingBase<Option<Gateway>, GatewayData>, 
            IAutoConnectToGatewaySetting, 
            IAutoConnectToGatewayByIdentifierSetting,
            IListen<GatewaysChangedEvent>,
            IVipListen
    {
        /// <summary>
        /// Completed by the first gateways event; canceled and replaced if the setting is cleared
        /// before that.
        /// </summary>
        private TaskCompletionSource<DictionaryWithFallback<Gateway>> _waitingForGatewaysTcs = new TaskCompletionSource<DictionaryWithFallback<Gateway>>();
        private readonly IUserSettingsAndCacheRepository _repository;
        private readonly ILog _log;
        /// <summary>
        /// Null until a gateways event arrives, and null again after the setting is cleared;
        /// GetGateway uses it directly whenever it is set.
        /// </summary>
        private DictionaryWithFallback<Gateway> _gatewaysDictionary;
        /// <summary>
        /// Identifier of the current choice, kept so that each new gateway list can resolve it
        /// again.
        /// </summary>
        private Option<string> _autoConnectGatewayIdentifier;
        /// <summary>
        /// In-memory copy of the migration record, so the repository is not read again once the
        /// step is known to be done.
        /// </summary>
        private DbMigrations? _dbMigrations;

        public AutoConnectToGatewaySetting(IEvents events, IUserSettingsAndCacheRepository repository, ILog log)
            : base(events, repository, log)
        {
            _repository = repository;
            _log = log;
        }
        
        public Task Handle(GatewaysChangedEvent e)
        {
            return SyncTask.Run(() =>
            {
                _gatewaysDictionary = e.GatewaysDictionary;

                // The first event releases waiters. Later events resolve the saved identifier
                // against the new list and pass it to ActualizeAndNotify.
                if (_waitingForGatewaysTcs.Task.IsCompleted)
                {
                    if (_autoConnectGatewayIdentifier.HasValue)
                    {
                        ActualizeAndNotify(e.GatewaysDictionary.GetById(_autoConnectGatewayIdentifier.Value), false);
                    }
                }
                else
                {
                    _waitingForGatewaysTcs.SetResult(e.GatewaysDictionary);
                }
            });
        }

        protected override void ActualizeSetting(SettingChangedEventBase<Option<Gateway>> e)
        {
            // Some(gateway) keeps its Identifier; None clears it.
            _autoConnectGatewayIdentifier = e.NewValue.HasValue
                ? ConvertToInternal(e.NewValue.Value)?.Identifier
                : Option<string>.None;

            if (!e.NewValue.HasValue)
            {
                _gatewaysDictionary = null;

                // Canceling makes any GetGateway still awaiting the list throw
                // TaskCanceledException. A fresh source is then installed for the next gateways
                // event to complete.
                if (!_waitingForGatewaysTcs.Task.IsCompleted)
                {
                    _waitingForGatewaysTcs?.SetCanceled();
                }
                
                _waitingForGatewaysTcs = new TaskCompletionSource<DictionaryWithFallback<Gateway>>();
            }

            base.ActualizeSetting(e);
        }

        protected override Expression<Func<SettingsModel, GatewayData>> PropertyExpression =>
            sm => sm.AutoConnectToGateway;

        protected override ForceableSettingChangedEvent<Option<Gateway>> GetRemoteSettingChangedEvent(Option<Option<Gateway>> newValue, bool isForced,  bool isFetchedOnline)
            => new AutoConnectToGatewayChangedEvent(newValue, isForced, isFetchedOnline);

        /// <summary>
        /// None maps to an empty GatewayData rather than null.
        /// </summary>
        protected override GatewayData ConvertToInternal(Option<Gateway> externalValue)
        {
            return !externalValue.HasValue
                ? new GatewayData()
                : new GatewayData { Id = externalValue.Value.Id, Identifier = externalValue.Value.Identifier };
        }

        /// <summary>
        /// Resolves by Identifier and may wait until the first gateway list arrives.
        /// </summary>
        protected override async Task<Option<Gateway>> ConvertToExternal(GatewayData internalValue)
            => await GetGateway(gd => gd.GetById(internalValue.Identifier));
        
        /// <summary>
        /// Waits with no timeout until a gateway list arrives or the setting is cleared.
        /// </summary>
        private async ValueTask<Option<Gateway>> GetGateway(Func<DictionaryWithFallback<Gateway>, Option<Gateway>> retrieveFunc)
        {
            if (_gatewaysDictionary is not null)
            {
                return retrieveFunc(_gatewaysDictionary);
            }

            var gatewaysDictionary = await _waitingForGatewaysTcs.Task;
            return retrieveFunc(gatewaysDictionary);
        }

        protected override bool IsForcedFromRemoteSettingsEvent(UserCentralizedSettingsChangedEvent e)
        {
            return e.UserCentralizedSettings.AutoConnect.IsEnforced;
        }

        /// <summary>
        /// Matches on Identifier with string.Equals, so the comparison is ordinal and
        /// case-sensitive.
        /// </summary>
        protected override async Task<Option<Gateway>> GetForcedValue(UserCentralizedSettingsChangedEvent e)
            => await GetGateway(gd => gd.FirstOrDefault(gw => string.Equals(gw.Identifier, e.UserCentralizedSettings.AutoConnect.Gateway)));
        
        protected override async Task<GatewayData?> GetValueFromRepository()
        {
            const string migrationId = "3.7.0_AutoConnectToGatewaySetting";

            // The in-memory copy is checked first, so once the step is recorded the repository is
            // not read for it again.
            if (_dbMigrations?.Completed.Contains(migrationId) != true)
            {
                _dbMigrations = (await _repository.Get<DbMigrations>()).IfNull(new DbMigrations());

                if (!_dbMigrations.Completed.Contains(migrationId))
                {
                    // The id is written before the data copy, so if the copy fails the step is not
                    // run again.
                    _dbMigrations.Completed.Add(migrationId);
                    await _repository.Overwrite(_dbMigrations.ToOption());
                    
                    // Skipped when the value was fetched online or no settings are stored; in
                    // those cases only the id is recorded.
                    if (!IsFetchedOnline && (await _repository.Get<SettingsModel>()) is { HasValue: true } settingModel)
                    {
                        await _repository.Modify<SettingsModel>(s =>
                        {
                            var setting = s.IfNull(new SettingsModel());

                            // ReSharper disable once PossibleInvalidOperationException
                            (setting.AutoConnectToGateway ??= new GatewayData()).Id = settingModel.Value.AutoConnectToGatewayId;

                            return (setting, true);
                        });
                    }
                }
            }

            return await base.GetValueFromRepository();
        }

        protected override async Task<Option<GatewayData>> GetUserValue()
        {
            var value = await GetValueFromRepository();
            // A null repository value becomes None instead of wrapping null.
            return value != null ? value.ToOption() : Option<GatewayData>.None;
        }

        /// <summary>
        /// Resolves the identifier against the gateway list, waiting for it if needed, then passes
        /// the result to the base Overwrite with false.
        /// </summary>
        public async Task Overwrite(string newValue)
        {
            var newValueExternal = await GetGateway(gd => gd.GetById(newValue));
            
            await Overwrite(newValueExternal, false);
        }
    }
}
