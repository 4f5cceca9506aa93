/*
 * Turns the setting, configuration, token and logout events into one cached state and drives the
 * adapter from it. Each handler passes a small change function to Apply, which runs it under a
 * lock and reports whether anything differed. Apply then works out whether protection should be on
 * and calls Reenable or Disable.
 */
using System;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Encryption;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Settings.ThreatProtection;
using CalsaTra.Domain.ThreatProtection.Models;
using CalsaTra.Domain.User.Events;

namespace CalsaTra.Domain.ThreatProtection
{
    /// <summary>
    /// Keeps download protection on while the setting is on and both the user's token and the
    /// configuration are known, and off otherwise. Any change of these re-enables it with the
    /// current values.
    /// </summary>
    public class ThreatProtect : IListen<ThreatProtectSettingChangedEvent>,
        IListen<ThreatProtectConfigChangedEvent>,
        IListen<TokensChangedEvent>,
        IListen<UserLoggedOutEvent>
    {
        private readonly IThreatProtectAdapter _threatProtectAdapter;
        private readonly ILog _log;
        private readonly AsyncLock _lock = new AsyncLock();

        private bool _isSettingEnabled;
        private ThreatProtectConfig _config;
        /// <summary>
        /// A change is found by comparing the new token with this field using !=.
        /// </summary>
        private B2BSecureString _token;
        /// <summary>
        /// Null until the first change is applied, so the first evaluation always reaches the
        /// adapter.
        /// </summary>
        private bool? _isActive;

        public interface IThreatProtectAdapter
        {
            Task Reenable(B2BSecureString token, Uri tpUrl, bool isMachineLearningEnabled, bool isDeepScanEnabled);

            Task Disable();
        }

        public ThreatProtect(IThreatProtectAdapter threatProtectAdapter, ILog log)
        {
            _threatProtectAdapter = threatProtectAdapter;
            _log = log;
        }

        public Task Handle(ThreatProtectSettingChangedEvent e) => Apply(() =>
        {
            var isEnabled = e.NewValue.IfNull(false);
            var changed = isEnabled != _isSettingEnabled;
            _isSettingEnabled = isEnabled;
            return changed;
        });

        public Task Handle(ThreatProtectConfigChangedEvent e) => Apply(() =>
        {
            var changed = !Equals(_config, e.Config);
            _config = e.Config;
            return changed;
        });

        public Task Handle(TokensChangedEvent e) => Apply(() =>
        {
            var changed = _token != e.NewValue?.Token;
            _token = e.NewValue?.Token;
            return changed;
        });

        public Task Handle(UserLoggedOutEvent e) => Apply(() =>
        {
            // Logout clears the token and config but keeps the setting flag, so a later login that
            // brings both back turns protection on again without a new setting event.
            var changed = _token != null || _config != null;
            _token = null;
            _config = null;
            return changed;
        });

        private async Task Apply(Func<bool> change)
        {
            // The lock keeps a change function and its adapter call from interleaving with another
            // handler's, so the fields and _isActive stay consistent.
            using (await _lock.LockAsync())
            {
                // An unchanged event is skipped, unless no adapter call has succeeded yet, in
                // which case it is evaluated anyway.
                if (!change() && _isActive.HasValue)
                {
                    return;
                }

                // Example: setting on and token present but config missing gives false; once a
                // config with an address arrives, the config handler reports a change and this
                // becomes true.
                var shouldBeActive = _isSettingEnabled && _token != null && _config?.TpBaseAddress != null;
                try
                {
                    if (shouldBeActive)
                    {
                        // Called on every relevant change while active, not only on the off-to-on
                        // switch, so a new token or new options reach the adapter.
                        await _threatProtectAdapter.Reenable(_token, _config.TpBaseAddress,
                            _config.IsMachineLearningEnabled, _config.IsDeepScanEnabled);
                    }
                    else if (_isActive != false)
                    {
                        await _threatProtectAdapter.Disable();
                    }

                    // Set only after the adapter call succeeds; after a failure _isActive keeps
                    // its old value, so a later change tries again.
                    _isActive = shouldBeActive;
                }
                catch (Exception ex)
                {
                    _log.Error($"Could not {(shouldBeActive ? "enable" : "disable")} threat protection", ex);
                }
            }
        }
    }
}
