/*
 * Passes changes of the always-on VPN setting to a platform adapter: each
 * AlwaysOnVpnEnabledChangedEvent with a value becomes one TurnOn or TurnOff call carrying the
 * event's forced flag, run inside the task from SyncTask.Run.
 */
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Domain.Settings.AlwaysOnVpn;
using CalsaTra.Common.Domain.Events;

namespace CalsaTra.Domain.AlwaysOnVpn
{
    public class AlwaysOnVpn : IListen<AlwaysOnVpnEnabledChangedEvent>
    {
#nullable disable
        public interface IAlwaysOnVpnAdapter
        {
            void TurnOn(bool isForced);
            void TurnOff(bool isForced);
        }

        private readonly IAlwaysOnVpnAdapter _alwaysOnVpnAdapter;

        public AlwaysOnVpn(IAlwaysOnVpnAdapter alwaysOnVpnAdapter)
        {
            _alwaysOnVpnAdapter = alwaysOnVpnAdapter;
        }

        /// <summary>
        /// An empty value means the setting is unknown, so the adapter is left as it is.
        /// </summary>
        public Task Handle(AlwaysOnVpnEnabledChangedEvent e)
            => SyncTask.Run(() =>
            {
                if (!e.NewValue.HasValue)
                    return;

                // True turns it on and false turns it off; for example NewValue true with IsForced
                // false calls TurnOn(false).
                if (e.NewValue.Value)
                    _alwaysOnVpnAdapter.TurnOn(e.IsForced);
                else
                    _alwaysOnVpnAdapter.TurnOff(e.IsForced);
            });
    }
}
