/*
 * Represents a live VPN connection and lets the user disconnect or copy the Smart Access device
 * address to the clipboard. The copy raises ClipboardOperationAnnouncementRequested before and
 * after, so listeners can announce both the attempt and its outcome, and it retries because the
 * clipboard can be briefly held by another process. SmartAccessInfo is a bindable holder that
 * raises PropertyChanged only when a value really changes.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Runtime.InteropServices;
using System.Windows;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Log;
using Texts = CalsaTra.Resources.Texts;
using CalsaTra.Domain2.Vpn;
using CalsaTra.Domain2.Vpn.Models;

namespace CalsaTra.Main.VpnStates
{
    public class ConnectedVpnState : VpnState
    {
        /// <summary>
        /// The argument is the localized announcement text itself, not a resource key.
        /// </summary>
        public event EventHandler<string> ClipboardOperationAnnouncementRequested;
        
        private readonly IVpn _vpn;
        private readonly ILog _log;
        private readonly Retry _copyToClipboardRetry;
        
        public ConnectedVpnState(IVpn vpn, ILog log,
            string gatewayId, string gatewayDisplayName, VpnTechnology vpnProtocol, SmartAccessInfo smartAccessInfo) : base(gatewayId)
        {
            _vpn = vpn;
            _log = log;
            GatewayDisplayName = gatewayDisplayName;
            VpnProtocol = vpnProtocol;
            SmartAccess = smartAccessInfo;

            // Up to 10 retries 100 ms apart, only for ExternalException, which covers the
            // COMException the WPF clipboard throws when it cannot be opened; other exceptions are
            // not retried.
            _copyToClipboardRetry = new Retry()
                .SetNumOfRetries(10)
                .SetSleepInBetween(TimeSpan.FromMilliseconds(100))
                .RetryOn(ex => ex is ExternalException)
                .WithLog(log.Warn);
        }

        public string GatewayDisplayName { get; }
        public VpnTechnology VpnProtocol { get; }
        public SmartAccessInfo SmartAccess { get; }

        /// <summary>
        /// async void, so the caller cannot await the disconnect or observe its exceptions.
        /// </summary>
        public async void Disconnect()
        {
            _log.Info("User: Disconnect (ConnectedVpnState)");
            await _vpn.Disconnect();
        }

        public async void CopyToClipboard()
        {
            ClipboardOperationAnnouncementRequested?.Invoke(this, Texts.AccessibilityCopyingDeviceName);

            // isCopied is true when an attempt succeeds; when the retries run out, the false
            // passed as fallback becomes the result.
            bool isCopied = await _copyToClipboardRetry.FallbackIfAllFail(async () =>
            {
                // Prefers the DNS name, then the IP address text, then an empty string, which is
                // also used when SmartAccess is null.
                string clipboardContent = SmartAccess?.DnsName ?? SmartAccess?.IpAddress?.ToString() ?? string.Empty;
                Clipboard.SetText(clipboardContent);

                return true;
            }, false);

            ClipboardOperationAnnouncementRequested?.Invoke(this, isCopied 
                ? Texts.AccessibilityDeviceNameCopiedAnnouncement
                : Texts.AccessibilityDeviceNameCopyFailedAnnouncement);
        }

        public override bool IsActive => true;

        public class SmartAccessInfo : INotifyPropertyChanged
        {
            private IPAddress _ipAddress;
            private string _dnsName;
            private bool _isSmartAccessEnabled;

            public event PropertyChangedEventHandler PropertyChanged;
            
            public IPAddress IpAddress
            {
                get => _ipAddress;
                set
                {
                    // With no current address only a null value is a no-op; otherwise IPAddress
                    // compares by value, so an equal address in a new instance raises no event.
                    if (_ipAddress?.Equals(value) ?? value is null)
                    {
                        return;
                    }

                    _ipAddress = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IpAddress)));
                }
            }

            public string DnsName
            {
                get => _dnsName;
                set
                {
                    // String == compares contents, so setting an equal string raises no event.
                    if (_dnsName == value)
                    {
                        return;
                    }

                    _dnsName = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DnsName)));
                }
            }

            public bool IsSmartAccessEnabled
            {
                get => _isSmartAccessEnabled;
                set
                {
                    if (_isSmartAccessEnabled == value)
                    {
                        return;
                    }

                    _isSmartAccessEnabled = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSmartAccessEnabled)));
                }
            }
        }
    }
}
