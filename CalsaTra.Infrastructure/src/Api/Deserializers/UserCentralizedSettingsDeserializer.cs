/*
 * Turns an HTTP response into expiring user settings. An ExpiringDataDeserializer reads the
 * response DTO and its expiry data, and Deserialize copies that expiry onto a new wrapper whose
 * data is mapped from the DTO. Mapping replaces each missing setting with a default-constructed
 * one and rebuilds the trusted Wi-Fi list. Each network in that list is dropped with a warning if
 * its SSID is blank or if its security type, gateway, DNS entries or device range are present but
 * invalid. Networks that survive get normalised BSSIDs and parsed addresses, and their empty lists
 * become None.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using DalnoTro.ClientApiSdk.Managers;
using DalnoTro.Utils;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Common.Domain.DateTime;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Infrastructure.Api.Models;
using CalsaTra.Infrastructure.Network;

namespace CalsaTra.Infrastructure.Api.Deserializers;

public class UserCentralizedSettingsDeserializer : IDeserializer<Expiring<UserCentralizedSettings>>
{
    private readonly IDeserializer<Expiring<UserCentralizedSettingsResponse>> _baseDeserializer;
    private readonly ILog _log;

    public UserCentralizedSettingsDeserializer(ILog log, IDateTime dateTime)
    {
        // The assignment inside the argument sets _log here, so Drop and the base deserializer
        // share one log instance.
        _baseDeserializer = new ExpiringDataDeserializer<UserCentralizedSettingsResponse>(_log = log, dateTime);
    }
    
    public async Task<Expiring<UserCentralizedSettings>> Deserialize(HttpResponseMessage response)
    {
        var expiringResponse = await _baseDeserializer.Deserialize(response);

        // ExpiresIn and LocalExpiresAt pass through unchanged, and only the payload is converted.
        return new Expiring<UserCentralizedSettings>
        {
            ExpiresIn = expiringResponse.ExpiresIn,
            LocalExpiresAt = expiringResponse.LocalExpiresAt,
            Data = Map(expiringResponse.Data)
        };
    }
    
    private UserCentralizedSettings Map(UserCentralizedSettingsResponse dto)
    {
        return new UserCentralizedSettings
        {
            AutoUpdates = dto.AutoUpdates ?? new BoolSetting(),
            TwoFactorAuth = dto.TwoFactorAuth ?? new BoolSetting(),
            DownloadProtection = dto.DownloadProtection ?? new BoolSetting(),
            SmartAccess = dto.SmartAccess ?? new BoolSetting(),
            AlwaysOnVpn = dto.AlwaysOnVpn ?? new BoolSetting(),
            WebProtect = dto.WebProtect ?? new BoolSetting(),
            DeviceSecurityPosture = dto.DeviceSecurityPosture ?? new BoolSetting(),
            LanAccess = dto.LanAccess ?? new BoolSetting(),
            AutoConnect = dto.AutoConnect ?? new AutoConnectSetting(),
            AutoLaunch = dto.AutoLaunch ?? new BoolSetting(),
            KillSwitch = dto.KillSwitch ?? new BoolSetting(),
            TrustedWifiNetworks = Map(dto.TrustedWifiNetworks)
        };
    }

    /// <summary>
    /// A null dto or null Networks yields a non-enforced setting with an empty list, so the result
    /// never holds a null list. The Map method group here resolves to the RemoteWiFiInfoDto
    /// overload, and the HasValue filter removes each network that it dropped.
    /// </summary>
    private WiFiSetting Map(WiFiSettingDto? dto)
    {
        return new WiFiSetting
        {
            IsEnforced = dto?.IsEnforced ?? false,
            Networks = dto?.Networks?
                .Select(Map)
                .Where(network => network.HasValue)
                .Select(network => network.Value)
                .ToList()
                ?? new List<RemoteWiFiInfo>()
        };
    }

    private Option<RemoteWiFiInfo> Map(RemoteWiFiInfoDto? dto)
    {
        if (string.IsNullOrWhiteSpace(dto?.Ssid))
        {
            // Without an SSID there's no network to recognise. Log and skip it rather than aborting the whole settings payload because
            // of one bad entry - the valid networks should still be applied.
            return Drop("Dropping a remote Wi-Fi network that has no SSID");
        }

        // A blank security type is allowed and later maps to null. A non-blank one must match one
        // of the four known names after trimming and lowercasing, so " WPA2-Enterprise " is
        // accepted.
        if (!string.IsNullOrWhiteSpace(dto.SecurityType) && ParseSecurityType(dto.SecurityType) == null)
        {
            return Drop($"unrecognised security_type '{dto.SecurityType}'");
        }

        if (IsUnparsableIp(dto.DefaultGatewayIp))
        {
            return Drop("unparsable DefaultGatewayIp.");
        }

        if (dto.DnsServers?.FirstOrDefault(IsUnparsableIp) != null)
        {
            return Drop("unparsable DnsServers entry.");
        }

        if (IsInvalidRange(dto.DeviceIpRange))
        {
            return Drop("invalid DeviceIpRange.");
        }

        // Every present field has been validated by this point, so these parsers only yield null
        // or None for values that were absent.
        return new RemoteWiFiInfo
        {
            Ssid = dto.Ssid,
            Bssid = AsOptionalList(Bssids(dto.Bssid)),
            SecurityType = ParseSecurityType(dto.SecurityType),
            DefaultGatewayIp = ParseIp(dto.DefaultGatewayIp),
            DeviceIpRange = ToIpRange(dto.DeviceIpRange),
            DnsServers = AsOptionalList(ParseIps(dto.DnsServers))
        };
    }

    private Option<RemoteWiFiInfo> Drop(string reason)
    {
        _log.Warn($"Dropping the remote Wi-Fi network: {reason}");
        return Option<RemoteWiFiInfo>.None;
    }

    // An absent or blank value is valid - the field is optional. Present but unparsable is not.
    private static bool IsUnparsableIp(string? value)
    {
        // Trimming before parsing matches ParseIp, so validation and the later parse judge the
        // same text.
        return !string.IsNullOrWhiteSpace(value) && !IpParser.Parse(value.Trim()).HasValue;
    }

    // An absent range is valid; a present one needs an address and a mask length of at most 32.
    static bool IsInvalidRange(Cidr? cidr) => cidr is not null && (cidr.Address is null || cidr.MaskLength > 32);

    /// <summary>
    /// Null or empty becomes None, so a BSSID list that held only blanks ends up as None rather
    /// than an empty list.
    /// </summary>
    static Option<List<T>> AsOptionalList<T>(List<T>? values) => values is { Count: > 0 } ? values : Option<List<T>>.None;
    /// <summary>
    /// Blanks are removed before MacAddress.Normalize runs, and a null list becomes empty.
    /// </summary>
    static List<string> Bssids(List<string>? values) => values?.Where(bssid => !string.IsNullOrWhiteSpace(bssid)).Select(MacAddress.Normalize).ToList() ?? [];

    private static WiFiSecurityType? ParseSecurityType(string? securityType)
    {
        // An unrecognised name returns null, which the network mapper treats as a reason to drop
        // only when the input was non-blank.
        return securityType?.Trim().ToLowerInvariant() switch
        {
            "open" => WiFiSecurityType.Open,
            "wpa2-enterprise" => WiFiSecurityType.WPA2Enterprise,
            "wpa2-wpa3-personal" => WiFiSecurityType.WPA2WPA3Personal,
            "wpa3-enterprise" => WiFiSecurityType.WPA3Enterprise,
            _ => null
        };
    }

    private static List<IPAddress> ParseIps(List<string>? values)
    {
        return values?
            // Drops a blank or unparsable entry.
            .Select(ParseIp)
            .Where(ip => ip.HasValue)
            .Select(ip => ip.Value)
            .ToList()
            ?? new List<IPAddress>();
    }

    private static Option<IPAddress> ParseIp(string? value)
    {
        return string.IsNullOrWhiteSpace(value) ? Option<IPAddress>.None : IpParser.Parse(value.Trim());
    }

    private static Option<IpRange> ToIpRange(Cidr? cidr)
    {
        if (cidr is null) return Option<IpRange>.None;

        return new IpRange
        {
            Address = new IPAddress(new[] { cidr.Address!.Byte_1, cidr.Address.Byte_2, cidr.Address.Byte_3, cidr.Address.Byte_4 }),
            MaskLength = cidr.MaskLength
        };
    }
}
