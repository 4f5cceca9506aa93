// Stand-in for the native tunnel library's generated bindings (uniffi.telio): only the types and members this repository uses.
using System.Collections.Generic;

namespace uniffi.telio
{
    public interface TelioEventCb
    {
        void Event(Event payload);
    }

    public record Event
    {
        public record Node(TelioNode body) : Event;

        public record Relay(Server body) : Event;

        public record Error(ErrorEvent body) : Event;
    }

    public record TelioNode(
        string identifier,
        string publicKey,
        string nickname,
        NodeState state,
        LinkState? linkState,
        bool isExit,
        bool isVpn,
        List<string> ipAddresses,
        List<string> allowedIps,
        string endpoint,
        string hostname,
        bool allowIncomingConnections,
        bool allowPeerSendFiles,
        PathType path);

    public record Server(
        string regionCode,
        string name,
        string hostname,
        string ipv4,
        ushort relayPort,
        ushort stunPort,
        ushort stunPlaintextPort,
        string publicKey,
        uint weight,
        bool usePlainText,
        RelayState connState);

    public record ErrorEvent(ErrorLevel level, ErrorCode code, string msg);

    public enum NodeState { Disconnected, Connecting, Connected }

    public enum LinkState { Down, Up }

    public enum PathType { Relay, Direct }

    public enum RelayState { Disconnected, Connecting, Connected }

    public enum ErrorLevel { Critical, Severe, Warning, Notice }

    public enum ErrorCode { NoError, Unknown }

    public enum TelioLogLevel { Error, Warning, Info, Debug, Trace }
}
