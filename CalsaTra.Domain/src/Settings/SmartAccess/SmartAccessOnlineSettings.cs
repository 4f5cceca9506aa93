/*
 * Keeps the device's SmartAccess DNS name consistent between the SmartAccess API and local
 * settings. The string overload of Overwrite calls the API first, deleting the name for empty
 * input, and then stores the resulting SmartAccessInfo through the inherited Overwrite, which
 * publishes SmartAccessDnsNameChangedEvent. After the user repository is ready and the login was
 * online, it reads the current name from the API and stores it.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Exceptions;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Api;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.DeviceId;
using CalsaTra.Domain.Repository;
using CalsaTra.Domain.User.Events;
using DalnoTro.Utils;

namespace CalsaTra.Domain.Settings.SmartAccess
{
    public class SmartAccessOnlineSettings : LocalSettingBase<SmartAccessInfo>, ISmartAccessOnlineSettings
    {
        readonly ISmartAccessApi _smartAccessApi;
        readonly IDeviceId _deviceId;
        readonly ILog _log;

        public SmartAccessOnlineSettings(IEvents events, IUserSettingsAndCacheRepository repository,
            ISmartAccessApi smartAccessApi, IDeviceId deviceId, ILog log)
            : base(events, repository, log)
        {
            _smartAccessApi = smartAccessApi;
            _deviceId = deviceId;
            _log = log;
        }

        /// <summary>
        /// The API call happens before the inherited Overwrite, which can still skip the local
        /// write when the setting is forced locally and isForcedLocally is false.
        /// </summary>
        public async Task Overwrite(string newValue, bool isForcedLocally = false)
        {
            // Both null and empty strings delete the name remotely and store a default
            // SmartAccessInfo.
            if (string.IsNullOrEmpty(newValue))
            {
                await _smartAccessApi.DeleteSmartAccessDnsName(_deviceId.Get());
                await Overwrite(new SmartAccessInfo(), isForcedLocally);
            }
            else
            {
                // Stores what the API returns, not the raw input string.
                var setSmartAccessDnsName = await _smartAccessApi.SetSmartAccessDnsName(_deviceId.Get(), newValue);
                await Overwrite(setSmartAccessDnsName, isForcedLocally);
            }
        }

        /// <summary>
        /// Runs the base handling first, and then the online refresh replaces the loaded value.
        /// </summary>
        public override async Task Handle(UserRepositoryReadyEvent e)
        {
            await base.Handle(e);

            // An offline login skips the API call and keeps the locally stored value.
            if (!e.IsLoginOnline)
            {
                return;
            }

            try
            {
                var getSmartAccessDnsName = await _smartAccessApi.GetSmartAccessDnsName(_deviceId.Get());
                await Overwrite(getSmartAccessDnsName);
            }
            catch (DomainException ex)
            {
                // Only DomainException is logged and swallowed, so repository readiness handling
                // goes on; other exceptions propagate.
                _log.Error("Failed to get from api or apply SmartAccess DnsName.", ex);
            }
        }

        protected override Expression<Func<SettingsModel, SmartAccessInfo>> PropertyExpression =>
            sm => sm.SmartAccess;

        protected override Option<SettingChangedEventBase<SmartAccessInfo>> CreateChangedEvent(
            Option<SmartAccessInfo> value,
            bool isForcedLocally)
            => new SmartAccessDnsNameChangedEvent(value, isForcedLocally);
    }
}
