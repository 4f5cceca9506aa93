/*
 * Immutable snapshot of one peer node as reported by the telio library, with empty strings
 * standing in for missing text fields.
 */
namespace DalnoTro.ValsaLiaNetworkSdk;

public record TelioNodeEvent(
    string PublicKey,
    string State,
    bool IsExit,
    bool IsVpn,
    string Identifier,
    string[] AllowedIps,
    string Endpoint,
    string Hostname,
    string Path,
    bool AllowedIncomingConnections,
    bool AllowedPeerSendFiles,
    string LinkState,
    string Nickname,
    string[] IpAddresses)
{
    /// <summary>
    /// The text leaves out Identifier, Hostname and Nickname and ends with a trailing comma and
    /// space. Array members are joined with commas, so an empty array prints as [].
    /// </summary>
    public override string ToString()
    {
        return $"Public key='{PublicKey}', " +
               $"State='{State}', " +
               $"IsExit='{IsExit}', " +
               $"IsVpn='{IsVpn}', " +
               $"AllowedIps=[{string.Join(", ", AllowedIps)}], " +
               $"Endpoint='{Endpoint}', " +
               $"Path='{Path}', " +
               $"AllowedIncomingConnections='{AllowedIncomingConnections}', " +
               $"AllowedPeerSendFiles='{AllowedPeerSendFiles}', " +
               $"LinkState='{LinkState}', " +
               $"IpAddresses=[{string.Join(", ", IpAddresses)}], ";
    }
}
