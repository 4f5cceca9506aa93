/*
 * Wraps one native Telio instance so a caller can start a tunnel, stop it, read the last reported
 * state and make X25519 key pairs. The constructor routes the library's node, error and log
 * callbacks to private handlers. Connect stores the caller's tag and turns the config into an
 * allowed-IP list. It then starts the library under the adapter name before adding the server as
 * exit node. Each handler reads the tag at the moment it runs, so what an event carries depends on
 * whether Connect or Disconnect ran last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DalnoTro.Utils;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using uniffi.telio;

namespace DalnoTro.ValsaLiaNetworkSdk
{
    /// <summary>
    /// Runs one tunnel to a server through the native library. Node events of the library become
    /// VpnStateChanged, error events become ErrorOccurred; both carry the tag of the last Connect.
    /// </summary>
    public class ValsaLiaManager<T>
    {
        /// <summary>
        /// Every Connect dials the server IP on this fixed port, as "ip:51820".
        /// </summary>
        private const int ServerPort = 51820;

        private readonly string _adapterName;
        private readonly Action<string, Exception> _errorLogAction;
        private readonly Telio _telio;
        private ValsaLiaState _state = new ValsaLiaState(ValsaLiaState.State.Disconnected);
        /// <summary>
        /// Set by Connect and reset to default by Disconnect, so events raised after a Disconnect
        /// carry the default value.
        /// </summary>
        private Option<T> _tag;

        public ValsaLiaManager(
            string adapterName,
            Action<string> debugLogAction,
            Action<string, Exception> errorLogAction,
            TimeSpan? serverPollTimeout,
            bool enableDebugLog)
        {
            _adapterName = adapterName;
            _errorLogAction = errorLogAction;
            var eventHandler = new TelioEventHandler
            {
                OnEventAction = OnNodeEvent,
                OnErrorAction = OnErrorEvent,
                OnLogAction = (level, message) =>
                {
                    // The flag is captured once at construction; with it off, library log lines
                    // are dropped here and never reach debugLogAction.
                    if (enableDebugLog)
                    {
                        debugLogAction?.Invoke($"{level}: {message}");
                    }
                }
            };
            _telio = new Telio(eventHandler);
        }

        public event EventHandler<(ValsaLiaState state, Option<T> tag)> VpnStateChanged;

        public event EventHandler<(int? errorCode, string errorMessage, Option<T> tag)> ErrorOccurred;

        /// <summary>
        /// Without split tunnel routes, or in Inverse mode, all IPv4 traffic is routed to the server.
        /// </summary>
        public void Connect(ValsaLiaConnectionConfig<T> config)
        {
            _tag = config.Tag;
            var allowedIps = config.SplitTunnelMode == SplitTunnelMode.Default
                ? config.SplitTunnelRoutes.Select(r => $"{r.address}/{r.netMask}").ToList()
                : new List<string>();
            if (allowedIps.Count == 0)
            {
                allowedIps.Add("0.0.0.0/0");
            }

            // The library is started with the client's private key under the adapter name before
            // the exit node is added; both steps run on every Connect.
            _telio.StartNamed(config.ClientPrivateKey, _adapterName);
            _telio.ConnectToExitNode(null, config.ServerPublicKey, allowedIps, $"{config.ServerIp}:{ServerPort}");
        }

        public void Disconnect()
        {
            _telio.Stop();
            // The tag is cleared only after Stop returns, and the cached state is left as the last
            // node event set it.
            _tag = default;
        }

        /// <summary>
        /// The state is Disconnected until the first node event and afterwards whatever the latest
        /// event reported; Disconnect itself does not change it.
        /// </summary>
        public (ValsaLiaState, Option<T>) GetCurrentConnection() => (_state, _tag);

        /// <summary>
        /// Both keys are raw 32-byte X25519 keys in base64.
        /// </summary>
        public (string privateKey, string publicKey) GenerateKeys()
        {
            // Each call draws a new private key, and the public key is derived from it, so the two
            // always belong together.
            var privateKey = new X25519PrivateKeyParameters(new SecureRandom());
            return (Convert.ToBase64String(privateKey.GetEncoded()),
                Convert.ToBase64String(privateKey.GeneratePublicKey().GetEncoded()));
        }

        private void OnNodeEvent(TelioNodeEvent node)
        {
            // Only the exact strings "connected" and "connecting" map to their states; any other
            // value counts as Disconnected, while the raw string is kept in the new state.
            var state = node.State switch
            {
                "connected" => ValsaLiaState.State.Connected,
                "connecting" => ValsaLiaState.State.Connecting,
                _ => ValsaLiaState.State.Disconnected
            };
            _state = new ValsaLiaState(state, node.State);
            VpnStateChanged?.Invoke(this, (_state, _tag));
        }

        private void OnErrorEvent(TelioErrorEvent error)
        {
            // The error is logged first, with no exception attached, and then raised to
            // subscribers.
            _errorLogAction?.Invoke($"{error.Level} {error.Code}: {error.Message}", null);
            // The code string is parsed as an ErrorCode member name or number and cast to int; a
            // string that is neither makes Enum.Parse throw before ErrorOccurred is raised.
            ErrorOccurred?.Invoke(this, ((int)Enum.Parse<ErrorCode>(error.Code), error.Message, _tag));
        }
    }
}
