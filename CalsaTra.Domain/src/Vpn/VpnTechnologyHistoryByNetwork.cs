/*
 * Keeps a bounded list of VPN technologies for the current network and saves it in the repository
 * under a per-network key. The key is the Wi-Fi SSID when it is present and not blank, else the
 * external IP, else "Unknown". Wi-Fi and IP insight events update the inputs for that key and
 * reload the list. AddToHistory appends an entry, trims the oldest ones and overwrites the stored
 * record.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.IpInsights;
using CalsaTra.Domain.WiFi;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Repository;

namespace CalsaTra.Domain.Vpn
{
    public class VpnTechnologyHistoryByNetwork : IVpnTechnologyHistory,
        IListen<WiFiChangedEvent>, 
        IListen<IpInsightsChangedEvent>
    {
        private readonly IRepository _repository;
        private Option<IPAddress> _externalIp;
        private Option<string> _wiFiSsid;

        public List<VpnTechnology> Technologies { get; private set; }
            = new List<VpnTechnology>();

        public VpnTechnologyHistoryByNetwork(IRepository repository)
        {
            _repository = repository;
        }

        public async Task AddToHistory(VpnTechnology vpnTechnology, int maxHistorySize)
        {
            Technologies.Add(vpnTechnology);

            // With 6 entries and a maximum of 5, Skip(1) drops the oldest. A maximum of 0 or less
            // empties the list.
            var extraElements = Technologies.Count - maxHistorySize;
            if (extraElements > 0)
            {
                Technologies = Technologies.Skip(extraElements).ToList();
            }

            // The key is worked out at write time, so the record goes to whichever network is
            // current now.
            await _repository.Overwrite(CurrentNetworkKey, new VpnTechnologyHistoryRecord
            {
                VpnTechnologies = Technologies
            }.ToOption());
        }

        public async Task Handle(WiFiChangedEvent e)
        {
            var wifiSsid = e.Network.HasValue ? e.Network.Value.Ssid : Option<string>.None;
            
            // The same SSID reported again does not reload the list.
            if (wifiSsid.Equals(_wiFiSsid))
            {
                return;
            }

            _wiFiSsid = wifiSsid;
            await LoadCurrentNetworkSuccessList();
        }

        public async Task Handle(IpInsightsChangedEvent e)
        {
            if (Equals(e.NewValue.Ip, _externalIp))
            {
                return;
            }

            _externalIp = e.NewValue.Ip;
            // A new IP reloads only when there is no SSID, because an SSID takes priority in the
            // key.
            if (!_wiFiSsid.HasValue)
            {
                await LoadCurrentNetworkSuccessList();
            }
        }

        private string CurrentNetworkKey
        {
            get
            {
                if (!_wiFiSsid.HasValue || string.IsNullOrWhiteSpace(_wiFiSsid.Value))
                {
                    if (!_externalIp.HasValue) return "Unknown";
                    return _externalIp.Value.ToString();
                }
                else
                {
                    return _wiFiSsid.Value;
                }
            }
        }

        private async Task LoadCurrentNetworkSuccessList()
        {
            var record = await _repository.Get<VpnTechnologyHistoryRecord>(CurrentNetworkKey);
            // Unknown entries are dropped on load. A missing record starts a fresh empty list.
            Technologies = record.HasValue
                ? record.Value.VpnTechnologies.Where(x => x != VpnTechnology.Unknown).ToList()
                : new List<VpnTechnology>();
        }
    }
}
