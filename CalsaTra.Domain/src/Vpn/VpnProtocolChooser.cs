/*
 * Decides the order in which VPN protocols are tried for a gateway and tracks the position in that
 * order. The protocol setting, which arrives by event, picks a fixed rotation. In Auto mode the
 * order comes from a history of protocols that connected successfully. Reset builds the walk from
 * the protocols the gateway offers, MoveToNext advances it and Current reads it, so MoveToNext
 * must run once after Reset before Current is valid. EnsureSettingsLoadedBeforeReset lets callers
 * wait for the first setting event, and successful Auto connections are added to the history.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Exceptions;
using CalsaTra.Domain.Settings.Protocol;
using CalsaTra.Domain.Vpn.Events;
using CalsaTra.Domain.Vpn.Models;

namespace CalsaTra.Domain.Vpn
{
    public class VpnProtocolChooser : IVpnProtocolChooser,
        IListen<VpnProtocolSettingChangedEvent>,
        IListen<VpnStateChangedEvent>
    {
        private const VpnTechnology Udp = VpnTechnology.OpenUdp;
        private const VpnTechnology Tcp = VpnTechnology.OpenTcp;
        private const VpnTechnology Lynx = VpnTechnology.ValsaLia;

        /// <summary>
        /// Passed to the history as the size limit on each addition.
        /// </summary>
        private const int MaxHistorySize = 10;

        private readonly ILog _log;
        private readonly IVpnTechnologyHistory _successfulConnectionHistory;

        /// <summary>
        /// Evaluates to 3; a walk with fewer distinct protocols than this is not recorded in the
        /// history.
        /// </summary>
        private readonly int _countOfSupportedTechnologies = new[] { Udp, Tcp, Lynx }.Length;

        /// <summary>
        /// Each rotation tries the chosen protocol twice, then the other two, then the chosen one
        /// again; the duplicates give the same protocol several attempts.
        /// </summary>
        private readonly Dictionary<VpnTechnology, VpnTechnology[]> _preferredProtocolRotations = new Dictionary<VpnTechnology, VpnTechnology[]>
        {
            {
                Lynx, new[]
                {
                    Lynx,
                    Lynx,
                    Udp,
                    Tcp,
                    Lynx
                }
            },
            {
                Udp, new[]
                {
                    Udp,
                    Udp,
                    Tcp,
                    Lynx,
                    Udp
                }
            },
            {
                Tcp, new[]
                {
                    Tcp,
                    Tcp,
                    Udp,
                    Lynx,
                    Tcp
                }
            },
        };

        /// <summary>
        /// Null until the first setting event; EnsureSettingsLoadedBeforeReset waits for that
        /// event.
        /// </summary>
        private VpnProtocolSettingSelection? _currentVpnProtocolSetting;
        /// <summary>
        /// Filtered rotation for the current gateway; null before the first Reset or
        /// TryUpdateSilently.
        /// </summary>
        private VpnTechnology[] _preparedList;
        /// <summary>
        /// Set to -1 by Reset, meaning no protocol has been taken yet.
        /// </summary>
        private int _index;

        /// <summary>
        /// Created by the first caller that has to wait, and completed once by the setting handler.
        /// </summary>
        private TaskCompletionSource<Void> _waitingForVpnProtocolSetting;

        public VpnProtocolChooser(ILog log, IVpnTechnologyHistory successfulConnectionHistory)
        {
            _log = log;
            _successfulConnectionHistory = successfulConnectionHistory;
        }

        public async Task<IVpnProtocolChooser> EnsureSettingsLoadedBeforeReset()
        {
            if (_currentVpnProtocolSetting.HasValue)
            {
                return this;
            }

            // Callers that arrive before the first setting event share one TaskCompletionSource,
            // so all of them resume when it completes.
            if (_waitingForVpnProtocolSetting == null)
            {
                _waitingForVpnProtocolSetting = new TaskCompletionSource<Void>();
            }

            await _waitingForVpnProtocolSetting.Task;
            return this;
        }

        public bool IsPreferredProtocol()
        {
            // False before any setting arrives. In Auto any protocol counts as preferred;
            // otherwise Current must map back to the chosen selection, which stops being true once
            // the walk moves to another protocol.
            return _currentVpnProtocolSetting != null &&
                   (_currentVpnProtocolSetting == VpnProtocolSettingSelection.Auto ||
                    Current.ToVpnProtocolSettingSelection() == _currentVpnProtocolSetting);
        }

        /// <summary>
        /// Valid only after MoveToNext; indexing with -1 right after Reset throws.
        /// </summary>
        public VpnTechnology Current => _preparedList[_index];

        /// <summary>
        /// Starts a new walk over the protocols the gateway offers: the preferred rotation of the
        /// chosen protocol, or in Auto mode the order the history suggests, without the protocols
        /// the gateway lacks. Throws when none is left.
        /// </summary>
        public void Reset(IEnumerable<VpnTechnology> available)
        {
            // The list is replaced and the index rewound before the empty check, so after the
            // throw MoveToNext also throws.
            _preparedList = PrepareList(available);
            _index = -1;

            if (_preparedList.Length == 0)
            {
                throw new FailedToChooseServerException("The gateway offers no protocol to try.", _log.Info);
            }
        }

        /// <summary>
        /// Throws once every protocol of the walk has been tried.
        /// </summary>
        public VpnTechnology MoveToNext()
        {
            // Example: a four-entry list allows four calls after Reset, taking indices 0 to 3; the
            // fifth call throws.
            if (_preparedList == null || _index + 1 >= _preparedList.Length)
            {
                throw new FailedToChooseServerException("All protocols have been tried.", _log.Info);
            }

            _index++;
            return Current;
        }

        /// <summary>
        /// Takes the new set of protocols without starting over, if the current protocol is still
        /// among them; otherwise changes nothing and returns false.
        /// </summary>
        public bool TryUpdateSilently(IEnumerable<VpnTechnology> available, VpnTechnology current)
        {
            var list = PrepareList(available);
            // IndexOf returns the first occurrence, so a repeated protocol lands on its earliest
            // slot. Example: for the list Udp, Udp, Tcp, Udp with current Udp, the index becomes 0
            // and the rest of the walk is tried again from there.
            var index = System.Array.IndexOf(list, current);
            if (index < 0)
            {
                return false;
            }

            _preparedList = list;
            _index = index;
            return true;
        }

        private VpnTechnology[] PrepareList(IEnumerable<VpnTechnology> available)
        {
            var availableList = available.ToList();
            // A concrete setting picks its rotation; Auto, Unknown or no setting yet falls back to
            // the history-based order.
            var order = _currentVpnProtocolSetting is { } setting
                        && setting != VpnProtocolSettingSelection.Auto
                        && setting != VpnProtocolSettingSelection.Unknown
                ? _preferredProtocolRotations[setting.ToVpnTechnology()]
                : GetAutoListForCurrentNetwork();

            // Filtering keeps both the order and the duplicates. Example: with the Udp rotation
            // and a gateway offering only Udp and Tcp, the result is Udp, Udp, Tcp, Udp.
            return order.Where(availableList.Contains).ToArray();
        }

        public Task Handle(VpnProtocolSettingChangedEvent e)
        {
            return SyncTask.Run(() =>
            {
                _currentVpnProtocolSetting = e.NewValue.ToNullable();
                
                // WaitingForActivation means the source has not completed yet; the check stops
                // later setting events from calling SetResult a second time, which would throw.
                if (_waitingForVpnProtocolSetting != null 
                    && _waitingForVpnProtocolSetting.Task.Status == TaskStatus.WaitingForActivation)
                {
                    _waitingForVpnProtocolSetting.SetResult(new Void());
                }
            });
        }

        public async Task Handle(VpnStateChangedEvent e)
        {
            // History is recorded only for a Connected state in Auto mode over a walk that offered
            // all three protocols, so gateways with fewer protocols do not shape the Auto order.
            if (e.State != VpnState.Connected || _currentVpnProtocolSetting != VpnProtocolSettingSelection.Auto ||
                _preparedList == null || _preparedList.Distinct().Count() < _countOfSupportedTechnologies)
            {
                return;
            }

            // Takes the protocol from the Connected event's connection info and passes
            // MaxHistorySize as the limit.
            await _successfulConnectionHistory.AddToHistory(e.ConnectionInfo.Value.VpnProtocol, MaxHistorySize);
        }

        private IEnumerable<VpnTechnology> GetAutoListForCurrentNetwork()
        {
            // Any past success over Lynx puts the Lynx rotation first.
            if (_successfulConnectionHistory.Technologies.Contains(Lynx))
            {
                return _preferredProtocolRotations[Lynx];
            }

            // Fewer than five entries, including an empty history, gives this short default; the
            // All checks below therefore never see an empty history.
            if (_successfulConnectionHistory.Technologies.Count < 5)
            {
                return new[]
                {
                    Lynx,
                    Udp,
                    Tcp,
                    Lynx
                };
            }

            // A history made up only of Udp successes, or below only of Tcp successes, uses that
            // protocol's rotation.
            if (_successfulConnectionHistory.Technologies.All(t => t == Udp))
            {
                return _preferredProtocolRotations[Udp];
            }

            if (_successfulConnectionHistory.Technologies.All(t => t == Tcp))
            {
                return _preferredProtocolRotations[Tcp];
            }

            // A mixed history without Lynx alternates the two protocols, starting with Udp, with
            // Lynx in the middle.
            return new[]
            {
                Udp,
                Tcp,
                Lynx,
                Udp,
                Tcp
            };
        }

    }
}
