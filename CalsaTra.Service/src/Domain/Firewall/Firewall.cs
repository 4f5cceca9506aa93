/*
 * Reference-counts requests to block non-VPN traffic and requests to lift that block temporarily,
 * calling the adapter only when the effective state changes. Each caller is identified by its
 * sender object, and a repeated request from the same sender is ignored. Traffic is blocked while
 * at least one blocker and no temporary unblocker exist. A change to the LAN access setting
 * re-applies an active block with the new flag. The kill-switch methods use the firewall itself as
 * sender, and one lock guards all state.
 */
using DalnoTro.Utils;
using CalsaTra.Domain.KillSwitch;
using CalsaTra.Service.Domain.Settings.LanAccess;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CalsaTra.Service.Domain.Firewall
{
    public class Firewall : IFirewall, IFirewallTemporaryOff, KillSwitch.IKillSwitchAdapter
    {
        public interface IFirewallAdapter
        {
            void BlockNonVpnTraffic(bool isLanAccessEnabled);
            void StopBlockingTraffic();
        }

        private readonly IFirewallAdapter _firewallAdapter;
        private readonly List<object> _blockers = new List<object>();
        private readonly List<object> _temporaryUnblockers = new List<object>();
        private readonly object _lockObj = new object();
        /// <summary>
        /// Stays false until the first setting notification arrives.
        /// </summary>
        private bool _isLanAccessEnabled;

        public Firewall(IFirewallAdapter firewallAdapter, ILanAccessSettingChangedNotifier lanAccessSetting)
        {
            _firewallAdapter = firewallAdapter;
            lanAccessSetting.SettingChanged += OnSettingChanged;
        }

        public void BlockNonVpnTraffic(object sender)
        {
            lock (_lockObj)
            {
                if (_blockers.Contains(sender)) return;
                _blockers.Add(sender);
                // Only the first blocker reaches the adapter; for example, with blockers A then B,
                // only A's call blocks. While a temporary unblock is active, the block waits for
                // ReleaseTemporaryUnblock.
                if (_blockers.Count == 1 && _temporaryUnblockers.Count == 0)
                {
                    _firewallAdapter.BlockNonVpnTraffic(_isLanAccessEnabled);
                }
            }
        }

        public void ReleaseBlock(object sender)
        {
            lock (_lockObj)
            {
                var removedObject = _blockers.Remove(sender);
                // Removing an unknown sender does nothing. Traffic is released only when the last
                // blocker leaves, and only if no temporary unblock already holds it open.
                if (removedObject && _blockers.Count == 0 && _temporaryUnblockers.Count == 0)
                {
                    _firewallAdapter.StopBlockingTraffic();
                }
            }
        }

        public void TemporaryUnblockNonVpnTraffic(object sender)
        {
            lock (_lockObj)
            {
                if (_temporaryUnblockers.Contains(sender)) return;
                _temporaryUnblockers.Add(sender);
                // The adapter is called only when a block is actually in effect; unblocking with
                // no blockers just records the sender.
                if (_temporaryUnblockers.Count == 1 && _blockers.Count > 0)
                {
                    _firewallAdapter.StopBlockingTraffic();
                }
            }
        }

        public void ReleaseTemporaryUnblock(object sender)
        {
            lock (_lockObj)
            {
                var removedObject = _temporaryUnblockers.Remove(sender);
                if (removedObject && _temporaryUnblockers.Count == 0 && _blockers.Count > 0)
                {
                    _firewallAdapter.BlockNonVpnTraffic(_isLanAccessEnabled);
                }
            }
        }

        private void OnSettingChanged(object sender, LanAccessSettingData e)
        {
            lock (_lockObj)
            {
                // An unchanged value returns early, so duplicate notifications never re-apply the
                // rules.
                if (e.IsEnabled == _isLanAccessEnabled) return;
                _isLanAccessEnabled = e.IsEnabled;
                if (_blockers.Count > 0 && _temporaryUnblockers.Count == 0)
                {
                    _firewallAdapter.BlockNonVpnTraffic(_isLanAccessEnabled);
                }
            }
        }

        public Task StopBlockingTraffic()
        {
            // Uses this as the sender, so the kill-switch block and release pair with each other
            // but never cancel another caller's block.
            return SyncTask.Run(() => ReleaseBlock(this));
        }

        public Task BlockNonVpnTraffic()
        {
            return SyncTask.Run(() => BlockNonVpnTraffic((object)this));
        }
    }
}
