/*
 * Combines the latest threat-block setting with the latest DNS server list and pushes the result
 * to the actualizer: the stored list when enabled, Empty otherwise. Both handlers run through
 * SyncTask.Run and share two fields. The setting stays null until one arrives or while it is
 * unset, and the list starts as Empty.
 */
using System.Threading.Tasks;

using DalnoTro.Utils;

using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Settings.ThreatBlock;

namespace CalsaTra.Domain.ThreatBlock
{

    public class ThreatBlock : IListen<ThreatBlockDnsServersChangedEvent>, IListen<ThreatBlockSettingChangedEvent>
    {
        private readonly IThreatBlockActualizer _threatBlockActualizer;
        private bool? _lastThreatBlockSettingValue;
        private DnsServers _threatBlockDnsServers = DnsServers.Empty;

        public interface IThreatBlockActualizer
        {
            void SetThreatBlockDnsServers(DnsServers dnsServers, bool shouldChangeUrgently);
        }

        public ThreatBlock(IThreatBlockActualizer threatBlockActualizer)
        {
            _threatBlockActualizer = threatBlockActualizer;
        }

        public Task Handle(ThreatBlockSettingChangedEvent e)
        {
            return SyncTask.Run(() =>
            {
                bool? isThreatBlockEnabled = e.NewValue.ToNullable();
                // A repeated value returns early, so the actualizer is not called twice for the
                // same setting.
                if (_lastThreatBlockSettingValue == isThreatBlockEnabled)
                {
                    return;
                }

                _lastThreatBlockSettingValue = isThreatBlockEnabled;
                // An unset value counts as disabled; urgency is requested only for a value that
                // exists and was not fetched online.
                SetVpnDnsServers(isThreatBlockEnabled ?? false, e.NewValue.HasValue && !e.IsFetchedOnline);
            });
        }

        public Task Handle(ThreatBlockDnsServersChangedEvent e)
        {
            return SyncTask.Run(() =>
            {
                _threatBlockDnsServers = e.DnsServers;
                // Before any setting arrives, the list is only stored; the next setting event
                // applies it.
                if (_lastThreatBlockSettingValue != null)
                {
                    SetVpnDnsServers(_lastThreatBlockSettingValue.Value, !e.IsFetchedOnline);
                }
            });
        }

        private void SetVpnDnsServers(bool isThreatBlockEnabled, bool shouldChangeUrgently)
        {
            _threatBlockActualizer.SetThreatBlockDnsServers(isThreatBlockEnabled ? _threatBlockDnsServers : DnsServers.Empty, shouldChangeUrgently);
        }
    }
}
