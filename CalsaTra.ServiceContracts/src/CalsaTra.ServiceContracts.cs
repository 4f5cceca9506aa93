/*
 * Declares the WCF contracts shared between a service host and its clients: endpoint name
 * segments, DataContract models for VPN connections, download scanning, updates and always-on VPN
 * state, and the service interfaces that carry them. Duplex services inherit IServiceWithCallback,
 * and a client calls RegisterCallback on them to receive the events of the interface named as
 * their CallbackContract. Most commands are one-way, so a caller gets no reply or fault from them
 * and learns the outcome from those events or from request-reply queries such as
 * GetCurrentConnection and GetCurrentState. The models override equality and ToString to compare
 * connection attempts and to render compact one-line text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.ServiceModel;
using CalsaTra.ServiceContracts.AlwaysOnVpn.State;
using CalsaTra.ServiceContracts.Exceptions;
using CalsaTra.ServiceContracts.ThreatProtection.Models;
using CalsaTra.ServiceContracts.Update.Models;
using CalsaTra.ServiceContracts.Vpn.Models;

namespace CalsaTra.ServiceContracts
{
    /// <summary>
    /// Holds the address segments for the hosted services, one base segment and one name per
    /// service contract below. The string values, not the constant names, are what end up in
    /// addresses, so a host and its clients built from this assembly must agree on every value.
    /// </summary>
    public class EndpointsSegmentsConstants
    {
        public const string BaseAddressSegment = "CalsaTra";
        public const string UpdateServiceEndpoint = "UpdateService";
        public const string OpenVpnServiceEndpoint = "OpenVpnService";
        public const string ValsaLiaServiceEndpoint = "ValsaLiaService";
        public const string KillSwitchServiceEndpoint = "KillSwitchService";
        public const string AlwaysOnVpnEndpoint = "AlwaysOnVpnService";
        public const string ThreatProtectEndpoint = "ThreatProtectService";
        public const string PrivilegedActionsEndpoint = "PrivilegedActionsService";
        public const string LanAccessEndpoint = "LanAccessService";
    }
}

namespace CalsaTra.ServiceContracts.Vpn.Models
{
    /// <summary>
    /// Settings for a ValsaLia connection: the target attempt plus the key material for the tunnel.
    /// </summary>
    [DataContract]
    public class ValsaLiaConnectionConfig
    {
        [DataMember]
        public ConnectionAttemptInfo ConnectionAttempt { get; set; }

        [DataMember]
        public string ServerPublicKey { get; set; }

        [DataMember]
        public string ClientPrivateKey { get; set; }

        [DataMember]
        public string ClientPublicKey { get; set; }
    }

    /// <summary>
    /// Sent through IValsaLiaEventsCallback.OnErrorOccurred; Server identifies the attempt the
    /// error belongs to.
    /// </summary>
    [DataContract]
    public class ValsaLiaError
    {
        [DataMember]
        public string ErrorMsg { get; set; }

        [DataMember]
        public ConnectionAttemptInfo Server { get; set; }

        public override string ToString() => $"{{ {nameof(ErrorMsg)}: {ErrorMsg}; {nameof(Server)}: {Server} }}";

    }

    /// <summary>
    /// Sent through IOpenVpnEventsCallback.OnErrorOccurred; VpnError gives a category that callers
    /// can branch on, while ErrorMsg carries free text.
    /// </summary>
    [DataContract]
    public class OpenVpnError
    {
        [DataMember]
        public VpnError VpnError { get; set; }

        [DataMember]
        public string ErrorMsg { get; set; }

        [DataMember]
        public ConnectionAttemptInfo Server { get; set; }

        public override string ToString() =>
            $"{{ {nameof(VpnError)}: {VpnError}; {nameof(ErrorMsg)}: {ErrorMsg}; {nameof(Server)}: {Server} }}";

    }

    /// <summary>
    /// Settings for an OpenVPN connection; Protocol selects UDP or TCP transport for the attempt in
    /// ConnectionAttempt.
    /// </summary>
    [DataContract]
    public class OpenVpnConnectionConfig
    {
        [DataMember]
        public string Username { get; set; }

        [DataMember]
        public string Password { get; set; }

        [DataMember]
        public TransportProtocol Protocol { get; set; }

        [DataMember]
        public ConnectionAttemptInfo ConnectionAttempt { get; set; }
    }

    /// <summary>
    /// A destination network given as an address plus prefix length, compared by both values so
    /// that route arrays can be matched element by element.
    /// </summary>
    [DataContract]
    public class Route : IEquatable<Route>
    {
        [DataMember]
        public IPAddress Destination { get; set; }

        [DataMember]
        public Byte NetMaskLength { get; set; }

        /// <summary>
        /// Any non-Route object, including null, is unequal; a Route is handed to the typed
        /// overload.
        /// </summary>
        public override bool Equals(object obj)
        {
            return (obj is Route route && Equals(route));
        }

        public bool Equals(Route other)
        {
            // Two routes are equal only when both the destination address and the prefix length
            // match.
            return other.Destination.Equals(Destination) && other.NetMaskLength == NetMaskLength;
        }

        public override int GetHashCode()
        {
            // Combines the address hash with the raw prefix length, so routes that differ only in
            // prefix usually get different hashes.
            return Destination.GetHashCode() ^ NetMaskLength;
        }

        public override string ToString()
        {
            return $"{Destination}\\{NetMaskLength}";
        }
    }

    /// <summary>
    /// Describes one attempt to reach a gateway: identity, addresses, DNS, routes and split-tunnel
    /// mode. It is carried inside configs, connection states and errors, and its value equality
    /// lets two attempts be compared field by field.
    /// </summary>
    [DataContract]
    public class ConnectionAttemptInfo : IEquatable<ConnectionAttemptInfo>
    {
        [DataMember]
        public string GatewayId { get; set; }

        /// <summary>
        /// 0 - shared, 1 - private
        /// </summary>
        [DataMember]
        public GatewayType Type { get; set; }

        [DataMember]
        public string DisplayName { get; set; }

        /// <summary>
        /// Gateway address; equality depends on it being set on the compared object.
        /// </summary>
        [DataMember]
        public IPAddress Ip { get; set; }

        [DataMember]
        public VpnTechnology VpnProtocol { get; set; }

        /// <summary>
        /// The client's address inside the tunnel; ToString prints "-" while it is null.
        /// </summary>
        [DataMember]
        public IPAddress ClientVpnLocalIp { get; set; }

        /// <summary>
        /// Internal connection attempt identifier.
        /// </summary>
        [DataMember]
        public int ConnectAttemptId { get; set; }

        [DataMember]
        public string Hostname { get; set; }

        [DataMember]
        public IPAddress DnsHost { get; set; }

        [DataMember]
        public IPAddress AlternativeDnsHost { get; set; }

        /// <summary>
        /// Routes for the tunnel; a null array is treated as empty by Equals and GetHashCode.
        /// </summary>
        [DataMember]
        public Route[] Routes { get; set; }

        /// <summary>
        /// Nullable, so a missing mode is a distinct value from both Inclusive and Exclusive in
        /// equality.
        /// </summary>
        [DataMember]
        public SplitTunnelMode? SplitTunnelMode { get; set; }

        /// <summary>
        /// Prints only the route count rather than each route, so an attempt with three routes
        /// shows RoutesCount: 3.
        /// </summary>
        public override string ToString() =>
            $"{{ GatewayId: {GatewayId}, Type: {Type}, DisplayName: {DisplayName}," +
            $" Hostname: {Hostname}, Dns: {DnsHost}, AlternativeDnsHost: {AlternativeDnsHost}," +
            $" RoutesCount: {Routes?.Length ?? 0}," +
            $" VpnProtocol: {VpnProtocol}, ClientVpnLocalIp: {ClientVpnLocalIp?.ToString() ?? "-"}," +
            $" ConnectAttemptId: {ConnectAttemptId} }}";

        public override bool Equals(object obj)
        {
            return obj is ConnectionAttemptInfo info && Equals(info);
        }

        public bool Equals(ConnectionAttemptInfo other)
        {
            // Ip is compared through other.Ip, so a null Ip on the other object makes the two
            // unequal; the other addresses go through static object.Equals, which treats two nulls
            // as equal. Routes compare in order with Route.Equals, so [A, B] and [B, A] differ,
            // while null and an empty array compare equal.
            return other != null &&
                   other.GatewayId == GatewayId &&
                   other.Type == Type &&
                   other.DisplayName == DisplayName &&
                   other.Ip?.Equals(Ip) == true &&
                   other.VpnProtocol == VpnProtocol &&
                   Equals(other.ClientVpnLocalIp, ClientVpnLocalIp) &&
                   other.ConnectAttemptId == ConnectAttemptId &&
                   other.Hostname == Hostname &&
                   Equals(other.DnsHost, DnsHost) &&
                   Equals(other.AlternativeDnsHost, AlternativeDnsHost) &&
                   Enumerable.SequenceEqual(other.Routes ?? Array.Empty<Route>(), Routes ?? Array.Empty<Route>()) &&
                   SplitTunnelMode == other.SplitTunnelMode;
        }

        public override int GetHashCode()
        {
            // XORs the hash of every field Equals checks, but for Routes uses only the length;
            // equal objects therefore always hash alike, and null and empty route arrays both
            // contribute 0.
            return (GatewayId?.GetHashCode() ?? 0) ^ Type.GetHashCode() ^ (DisplayName?.GetHashCode() ?? 0) ^
                   (Ip?.GetHashCode() ?? 0) ^
                   VpnProtocol.GetHashCode() ^ (ClientVpnLocalIp?.GetHashCode() ?? 0) ^
                   ConnectAttemptId.GetHashCode() ^ (Hostname?.GetHashCode() ?? 0) ^ (DnsHost?.GetHashCode() ?? 0) ^
                   (AlternativeDnsHost?.GetHashCode() ?? 0) ^ (Routes?.Length ?? 0) ^
                   (SplitTunnelMode?.GetHashCode() ?? 0);
        }
    }

    /// <summary>
    /// Reports a connection state with the attempt it refers to; returned by GetCurrentConnection
    /// and sent with each OnStateChanged event.
    /// </summary>
    [DataContract]
    public class VpnConnection
    {
        /// <summary>
        /// Coarse state; finer detail, when present, travels as text in InternalStateName.
        /// </summary>
        public enum State { Disconnected, Connecting, Connected, }

        [DataMember]
        public State ConnectionState { get; set; }

        [DataMember]
        public string InternalStateName { get; set; }

        [DataMember]
        public ConnectionAttemptInfo Server { get; set; }

        /// <summary>
        /// InternalStateName is appended in brackets only when non-empty, so Connecting with "Wait"
        /// prints Connecting(Wait), and with an empty name just Connecting.
        /// </summary>
        public override string ToString() => $"{{ {nameof(ConnectionState)}: {ConnectionState}" +
                                             $"{(string.IsNullOrEmpty(InternalStateName) ? "" : "(" + InternalStateName + ")")}; " +
                                             $"{nameof(Server)}: {Server} }}";
    }
}

namespace CalsaTra.ServiceContracts.Update.Models
{
    /// <summary>
    /// Organisation-level update policy pushed through IUpdateService.ApplyOrgSettings, compared by
    /// value over both flags.
    /// </summary>
    [DataContract]
    public class OrgUpdateSettings
    {
        [DataMember]
        public bool IsUpdateEnabled { get; set; }
        [DataMember]
        public bool IsForcedAfterMaxTimeout { get; set; }

        public override bool Equals(object obj) =>
            obj is OrgUpdateSettings settings &&
            settings.IsForcedAfterMaxTimeout == IsForcedAfterMaxTimeout &&
            settings.IsUpdateEnabled == IsUpdateEnabled;
        /// <summary>
        /// Each bool hashes to 0 or 1, so the XOR is 0 or 1; equal settings still always share a
        /// hash.
        /// </summary>
        public override int GetHashCode() => IsUpdateEnabled.GetHashCode() ^ IsForcedAfterMaxTimeout.GetHashCode();
    }
}

namespace CalsaTra.ServiceContracts.ThreatProtection.Models
{
    /// <summary>
    /// Result of scanning one file, kept in DownloadInfo.FileScans.
    /// </summary>
    [DataContract]
    public class FileScanDetails
    {
        [DataMember] public UInt32 Error { get; set; }

        [DataMember] public String Filename { get; set; }

        [DataMember] public UInt64 FileSize { get; set; }

        [DataMember] public UInt32 ScanDuration { get; set; }

        [DataMember] public string MalwareName { get; set; }

        /// <summary>
        /// Prints only the extension rather than the full file name; Path.GetExtension can throw on
        /// some path strings, and the catch then leaves the extension empty. For example,
        /// report.pdf prints Extension: .pdf, and a null Filename prints nothing there.
        /// </summary>
        public override string ToString()
        {
            var extension = string.Empty;
            try
            {
                extension = System.IO.Path.GetExtension(Filename);
            }
            catch
            {
                // ignored
            }

            return
                $"{{ Extension: {extension}; {nameof(MalwareName)}: {MalwareName}; {nameof(FileSize)}: {FileSize}; {nameof(ScanDuration)}: {ScanDuration}; {nameof(Error)}: {Error} }}";
        }
    }
    /// <summary>
    /// A scanned download, keyed by event ID in GetUnreportedMalwareEvents and sent alone through
    /// MalwareFound.
    /// </summary>
    [DataContract]
    public class DownloadInfo
    {
        [DataMember] public string Id { get; set; }

        [DataMember] public DateTimeOffset ScanEndedAt { get; set; }

        [DataMember] public String Filename { get; set; }

        [DataMember] public string DownloadOrigin { get; set; }

        [DataMember] public FileScanDetails[] FileScans { get; set; }

        public override string ToString()
        {
            var extension = string.Empty;
            try
            {
                extension = System.IO.Path.GetExtension(Filename);
            }
            catch
            {
                // ignored
            }

            // Shows the count of scans and the text of the last one; LastOrDefault yields null for
            // an empty array, which prints as nothing.
            return
                $"{{ {nameof(Id)}: {Id}; {nameof(ScanEndedAt)}: {ScanEndedAt}; Extension: {extension}; {nameof(FileScans)}.Count: {FileScans.Length}; {nameof(FileScans)}.Last(): {FileScans.LastOrDefault()} }}";
        }
    }

    /// <summary>
    /// Per-day scan counters returned by GetUnreportedDailyStatistics, where each entry is keyed by
    /// its day.
    /// </summary>
    [DataContract]
    public class DailyStatistics
    {
        [DataMember] public DateTimeOffset DateOnlyUtc { get; set; }
        [DataMember] public Dictionary<string, UInt32> ScanStatusCounts { get; set; }
        [DataMember] public UInt32 Downloads { get; set; }
        [DataMember] public UInt32 MalwareDownloads { get; set; }
        [DataMember] public String RecordVersion { get; set; }

        /// <summary>
        /// Renders each status count as "key: value" joined by commas, for example [ Clean: 5,
        /// Infected: 1 ].
        /// </summary>
        public override string ToString() =>
            $"{{ Date: {DateOnlyUtc}; {nameof(Downloads)}: {Downloads}; {nameof(MalwareDownloads)}: {MalwareDownloads}; {nameof(ScanStatusCounts)}: [ {string.Join(", ", ScanStatusCounts.Select(kvp => string.Format("{0}: {1}", kvp.Key, kvp.Value)))} ]; {nameof(RecordVersion)}: {RecordVersion} }}";
    }

    /// <summary>
    /// Settings passed to IThreatProtectService.Reenable; ToString abbreviates the two flags as ML
    /// and DS and leaves out the base address.
    /// </summary>
    [DataContract]
    public class ThreatProtectConfig
    {
        [DataMember]
        public Uri TpBaseAddress { get; set; }

        [DataMember]
        public Boolean IsMachineLearningEnabled { get; set; }

        [DataMember]
        public Boolean IsDeepScanEnabled { get; set; }

        public override string ToString() => $"{{ ML: {IsMachineLearningEnabled}; DS: {IsDeepScanEnabled} }}";
    }
}

namespace CalsaTra.ServiceContracts.Exceptions
{
    /// <summary>
    /// Fault detail declared by the kill-switch operations; Win32ErrorCode is nullable, so a fault
    /// may carry no such code.
    /// </summary>
    [DataContract]
    public class KillSwitchExceptionDetails : WrappedExceptionDetailsBase
    {
        [DataMember]
        public int? Win32ErrorCode { get; set; }
    }
}

namespace CalsaTra.ServiceContracts.AlwaysOnVpn.State
{
    /// <summary>
    /// Common base for always-on VPN states; being abstract, only the subclasses listed as
    /// ServiceKnownType on the contracts can travel over the wire.
    /// </summary>
    [DataContract]
    public abstract class AlwaysOnVpnStateBase
    {
        [DataMember]
        public bool IsForced { get; set; }

        /// <summary>
        /// GetType reports the runtime subclass, so an off state prints as { Type:
        /// AlwaysOnVpnIsCurrentlyOff; IsForced: True }.
        /// </summary>
        public override string ToString() => $"{{ Type: {GetType().Name}; {nameof(IsForced)}: {IsForced} }}";
    }

    [DataContract]
    public class AlwaysOnVpnIsCurrentlyOff: AlwaysOnVpnStateBase { }

    /// <summary>
    /// Derives from the timed base, unlike the currently-off and allowed states.
    /// </summary>
    [DataContract]
    public class AlwaysOnVpnTemporaryTurnedOff: TimedAlwaysOnVpnStateBase { }

    [DataContract]
    public class AlwaysOnVpnTemporaryOffDenied: TimedAlwaysOnVpnStateBase { }

    [DataContract]
    public class AlwaysOnVpnTemporaryOffAllowed: AlwaysOnVpnStateBase { }
}

namespace CalsaTra.ServiceContracts
{
    /// <summary>
    /// Base for duplex contracts; the event interface is chosen by each derived service's
    /// CallbackContract.
    /// </summary>
    [ServiceContract]
    public interface IServiceWithCallback
    {
        /// <summary>
        /// Registers calling process as callback receiver.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void RegisterCallback();
    }
}

namespace CalsaTra.ServiceContracts.AlwaysOnVpn
{
    using CalsaTra.ServiceContracts.AlwaysOnVpn.State;

    [ServiceContract]
    public interface IAlwaysOnVpnCallback
    {
        /// <summary>
        /// The parameter is the abstract base, so the serializer must be told every concrete
        /// subclass; a new state class has to be added here and on GetCurrentState alike.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        [ServiceKnownType(typeof(AlwaysOnVpnIsCurrentlyOff))]
        [ServiceKnownType(typeof(AlwaysOnVpnTemporaryTurnedOff))]
        [ServiceKnownType(typeof(AlwaysOnVpnTemporaryOffDenied))]
        [ServiceKnownType(typeof(AlwaysOnVpnTemporaryOffAllowed))]
        void StateChanged(AlwaysOnVpnStateBase newState);
    }

    /// <summary>
    /// Duplex contract: TurnOn, TurnOff and the temporary-off commands are one-way, while
    /// GetCurrentState is the request-reply way to read the state.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IAlwaysOnVpnCallback))]
    public interface IAlwaysOnVpnService: IServiceWithCallback
    {
        [OperationContract(IsOneWay = true)]
        void TurnOn(bool isForced);

        [OperationContract(IsOneWay = true)]
        void TurnOff(bool isForced);

        [OperationContract]
        [ServiceKnownType(typeof(AlwaysOnVpnIsCurrentlyOff))]
        [ServiceKnownType(typeof(AlwaysOnVpnTemporaryTurnedOff))]
        [ServiceKnownType(typeof(AlwaysOnVpnTemporaryOffDenied))]
        [ServiceKnownType(typeof(AlwaysOnVpnTemporaryOffAllowed))]
        AlwaysOnVpnStateBase GetCurrentState();

        [OperationContract(IsOneWay = true)]
        void TemporaryTurnOff();

        [OperationContract(IsOneWay = true)]
        void ResetTemporaryTurnOffDenyIntervals();
    }
}

namespace CalsaTra.ServiceContracts.KillSwitch
{
    using CalsaTra.ServiceContracts.Exceptions;

    /// <summary>
    /// Both operations are request-reply so that a failure can reach the caller as a
    /// KillSwitchExceptionDetails fault.
    /// </summary>
    [ServiceContract]
    public interface IKillSwitchService
    {
        [OperationContract]
        [FaultContract(typeof(KillSwitchExceptionDetails))]
        void BlockNonVpnTraffic();

        [OperationContract]
        [FaultContract(typeof(KillSwitchExceptionDetails))]
        void StopBlockingTraffic();
    }
}

namespace CalsaTra.ServiceContracts.LanAccess
{
    using CalsaTra.ServiceContracts.Exceptions;

    /// <summary>
    /// One-way toggle; the caller neither waits for nor learns about failure.
    /// </summary>
    [ServiceContract]
    public interface ILanAccessService
    {
        [OperationContract(IsOneWay = true)]
        void SetIsEnabled(bool isEnabled);
    }
}

namespace CalsaTra.ServiceContracts.PrivilegedActions
{
    /// <summary>
    /// Single one-way command with no reply.
    /// </summary>
    [ServiceContract]
    public interface IPrivilegedActionsService
    {
        [OperationContract(IsOneWay = true)]
        void DeleteExternallyManagedConfig();
    }
}

namespace CalsaTra.ServiceContracts.ThreatProtection
{
    using CalsaTra.ServiceContracts.Exceptions;
    using CalsaTra.ServiceContracts.ThreatProtection.Models;

    [ServiceContract]
    public interface IThreatProtectCallback
    {
        [OperationContract(IsOneWay = true)]
        void MalwareFound(DownloadInfo info);
    }

    /// <summary>
    /// Reporting works in pairs: a caller fetches unreported items, reports them elsewhere, then
    /// passes their keys back through the matching MarkAsReported call. The Mark calls are one-way
    /// and WCF does not allow fault contracts on one-way operations, so only the fetch calls
    /// declare one.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IThreatProtectCallback))]
    public interface IThreatProtectService: IServiceWithCallback
    {
        /// <summary>
        /// Request-reply, so a failure can come back as a ThreatProtectExceptionDetails fault.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ThreatProtectExceptionDetails))]
        void Reenable(string token, ThreatProtectConfig configuration);

        [OperationContract]
        [FaultContract(typeof(ThreatProtectExceptionDetails))]
        void Disable();

        [OperationContract]
        [FaultContract(typeof(ThreatProtectExceptionDetails))]
        Dictionary<string /*Event ID*/, DownloadInfo> GetUnreportedMalwareEvents();

        [OperationContract(IsOneWay = true)]
        void MarkAsReportedMalwareEvents(string[] malwareEventIds);

        [OperationContract]
        [FaultContract(typeof(ThreatProtectExceptionDetails))]
        Dictionary<DateTimeOffset, DailyStatistics> GetUnreportedDailyStatistics();

        /// <summary>
        /// Keys are the same days as in GetUnreportedDailyStatistics, each paired with the ID under
        /// which that day was reported.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void MarkAsReportedDailyStatistics(Dictionary<DateTimeOffset, string /*Report ID*/> reportedItems);
    }
}

namespace CalsaTra.ServiceContracts.Update
{
    using CalsaTra.ServiceContracts.Update.Models;

    /// <summary>
    /// Events delivered to clients registered through IUpdateService.RegisterCallback.
    /// </summary>
    [ServiceContract]
    public interface IUpdateEventsCallback
    {
        [OperationContract(IsOneWay = true)]
        void OnUpdateReady(UpdateInfo updateInfo);

        [OperationContract(IsOneWay = true)]
        void OnUpdateStarted();
    }

    /// <summary>
    /// Both operations are one-way; progress is reported through IUpdateEventsCallback.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IUpdateEventsCallback))]
    public interface IUpdateService: IServiceWithCallback
    {
        [OperationContract(IsOneWay = true)]
        void StartUpdate();

        [OperationContract(IsOneWay = true)]
        void ApplyOrgSettings(OrgUpdateSettings settings);
    }
}

namespace CalsaTra.ServiceContracts.Vpn.Models
{
    /// <summary>
    /// Numeric values follow declaration order from 0, so the summary on ConnectionAttemptInfo.Type
    /// relies on Shared being 0 and Private 1; reordering these members changes those values.
    /// </summary>
    public enum TransportProtocol { Udp, Tcp }
    public enum GatewayType { Shared, Private }
    public enum SplitTunnelMode { Inclusive, Exclusive }
    public enum VpnTechnology { OpenTcp, OpenUdp, ValsaLia }
    public enum VpnError { Other, AuthenticationError, CertificateMissingInSystem }
}

namespace CalsaTra.ServiceContracts.Vpn.ValsaLia
{
    using CalsaTra.ServiceContracts.Vpn.Models;

    /// <summary>
    /// State and error events for ValsaLia connections, each paired with the user name last passed
    /// as initiator.
    /// </summary>
    [ServiceContract]
    public interface IValsaLiaEventsCallback
    {
        [OperationContract(IsOneWay = true)]
        void OnStateChanged(VpnConnection args, string lastInitiatorWindowsUsername);

        [OperationContract(IsOneWay = true)]
        void OnErrorOccurred(ValsaLiaError args, string lastInitiatorWindowsUsername);
    }

    /// <summary>
    /// Connect, Disconnect and RemoveAdapter are one-way and take the initiating user's name;
    /// results arrive through IValsaLiaEventsCallback or are read with GetCurrentConnection.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IValsaLiaEventsCallback))]
    public interface IValsaLiaService: IServiceWithCallback
    {
        /// <summary>
        /// Removes all ValsaLia Tunnel adapters and services from the device
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void RemoveAdapter(string initiatorWindowsUsername);

        [OperationContract(IsOneWay = true)]
        void Connect(ValsaLiaConnectionConfig connection, string initiatorWindowsUsername);

        [OperationContract(IsOneWay = true)]
        void Disconnect(string initiatorWindowsUsername);

        /// <summary>
        /// The tuple element names exist only in C# source; the returned value is an ordinary
        /// two-item tuple.
        /// </summary>
        [OperationContract]
        (VpnConnection CurrentConnection, string LastInitiatorWindowsUsername) GetCurrentConnection();

        [OperationContract]
        (string PublicKey, string PrivateKey) GenerateKeys();
    }
}

namespace CalsaTra.ServiceContracts.Vpn.OpenVpn
{
    using CalsaTra.ServiceContracts.Vpn.Models;

    /// <summary>
    /// Same event shape as the ValsaLia callback, but errors carry OpenVpnError with a category.
    /// </summary>
    [ServiceContract]
    public interface IOpenVpnEventsCallback
    {
        [OperationContract(IsOneWay = true)]
        void OnStateChanged(VpnConnection args, string lastInitiatorWindowsUsername);

        [OperationContract(IsOneWay = true)]
        void OnErrorOccurred(OpenVpnError args, string lastInitiatorWindowsUsername);
    }

    /// <summary>
    /// Mirrors IValsaLiaService without adapter removal or key generation; the connection config
    /// carries credentials and transport protocol instead of keys.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IOpenVpnEventsCallback))]
    public interface IOpenVpnService: IServiceWithCallback
    {
        [OperationContract(IsOneWay = true)]
        void Connect(OpenVpnConnectionConfig connection, string initiatorWindowsUsername);

        [OperationContract(IsOneWay = true)]
        void Disconnect(string initiatorWindowsUsername);

        [OperationContract]
        (VpnConnection CurrentConnection, string LastInitiatorWindowsUsername) GetCurrentConnection();
    }
}
