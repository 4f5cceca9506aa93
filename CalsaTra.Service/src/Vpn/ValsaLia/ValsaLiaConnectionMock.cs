/*
 * Answers ValsaLia service calls without any SDK or network by reporting the platform as
 * unsupported. Connect and Disconnect only record the initiator and then, on thread-pool tasks,
 * send registered clients a Disconnected state with internal name PlatformNotSupported. Connect
 * also sends a "Platform not supported" error. GetCurrentConnection returns the same disconnected
 * state with no server.
 */
using System.ServiceModel;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Service.Domain.Vpn;
using CalsaTra.ServiceContracts;
using CalsaTra.ServiceContracts.Vpn.Models;
using CalsaTra.ServiceContracts.Vpn.ValsaLia;

namespace CalsaTra.Service.Vpn.ValsaLia
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single, IncludeExceptionDetailInFaults = true)]
    public class ValsaLiaConnectionMock : IValsaLiaService, IServiceWithCallback
    {
        private readonly ValsaLiaEventsCallback _valsaLiaEventsCallback;
        private readonly ActionsInitiatorContext _actionsInitiatorContext;

        public ValsaLiaConnectionMock(ValsaLiaEventsCallback valsaLiaEventsCallback, ActionsInitiatorContext actionsInitiatorContext)
        {
            _valsaLiaEventsCallback = valsaLiaEventsCallback;
            _actionsInitiatorContext = actionsInitiatorContext;
        }

        /// <summary>
        /// Does nothing, so no callback follows it.
        /// </summary>
        public void RemoveAdapter(string initiatorWindowsUsername)
        {
        }

        public void Connect(ValsaLiaConnectionConfig connection, string initiatorWindowsUsername)
        {
            _actionsInitiatorContext.LastInitiatorWindowsUsername = initiatorWindowsUsername;
            // The state and the error are posted as two separate tasks, so clients may receive
            // them in either order.
            PostDisconnectedStateAsync(connection.ConnectionAttempt);
            PostErrorAsync(connection.ConnectionAttempt);
        }

        public void Disconnect(string initiatorWindowsUsername)
        {
            _actionsInitiatorContext.LastInitiatorWindowsUsername = initiatorWindowsUsername;
            PostDisconnectedStateAsync();
        }

        public (VpnConnection CurrentConnection, string LastInitiatorWindowsUsername) GetCurrentConnection()
        {
            // Always reports Disconnected with no server, whatever was requested before.
            return (CreateDisconnectedState(), _actionsInitiatorContext.LastInitiatorWindowsUsername);
        }

        public (string PublicKey, string PrivateKey) GenerateKeys()
        {
            return (string.Empty, string.Empty);
        }

        public void RegisterCallback()
        {
            _valsaLiaEventsCallback.Register();
        }

        private void PostErrorAsync(ConnectionAttemptInfo connectionAttemptInfo)
        {
            // Runs off the calling thread so Connect returns before clients are called, and the
            // username is read when the task runs, not when it is queued.
            Task.Run(() =>
            {
                _valsaLiaEventsCallback.CallOnErrorOccurred(new ValsaLiaError
                {
                    ErrorMsg = "Platform not supported",
                    Server = connectionAttemptInfo
                }, _actionsInitiatorContext.LastInitiatorWindowsUsername);
            });
        }

        /// <summary>
        /// Without an attempt, as when called from Disconnect, the state carries no server.
        /// </summary>
        private void PostDisconnectedStateAsync(ConnectionAttemptInfo connectionAttemptInfo = null)
        {
            Task.Run(() => { _valsaLiaEventsCallback.CallOnStateChanged(CreateDisconnectedState(connectionAttemptInfo), _actionsInitiatorContext.LastInitiatorWindowsUsername); });
        }

        private VpnConnection CreateDisconnectedState(ConnectionAttemptInfo connectionAttemptInfo = null)
        {
            return new VpnConnection
            {
                ConnectionState = VpnConnection.State.Disconnected,
                InternalStateName = "PlatformNotSupported",
                Server = connectionAttemptInfo
            };
        }
    }
}
