namespace CalsaTra.Domain.Api.Models
{
    /// <summary>
    /// Security of a Wi-Fi network. The device reads it in one vocabulary and the organisation
    /// configures it in another; each pair of names below is one value, so the two compare equal.
    /// </summary>
    public enum WiFiSecurityType
    {
        Unknown = 0,
        Undefined = Unknown,
        None = 1,
        Open = None,
        WpaOrPsk = 2,
        WPA2WPA3Personal = WpaOrPsk,
        WpaOrEnterprise = 3,
        WPA2Enterprise = WpaOrEnterprise,
        Wpa3Enterprise = 4,
        WPA3Enterprise = Wpa3Enterprise
    }
}
