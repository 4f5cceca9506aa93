/*
 * Immutable description of one relay server and its connection state, filled by the event handler.
 */
namespace DalnoTro.ValsaLiaNetworkSdk;

public record TelioRelayEvent(
    string RegionCode,
    string Name,
    string Hostname,
    string Ipv4,
    ushort RelayPort,
    ushort StunPort,
    ushort StunPlaintextPort,
    string PublicKey,
    int Weight,
    string ConnState,
    bool UsePlainText);
