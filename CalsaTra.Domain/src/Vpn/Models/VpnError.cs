namespace CalsaTra.Domain.Vpn.Models
{
    /// <summary>
    /// Kinds of VPN error the app tells apart.
    /// </summary>
    public enum VpnError
    {
        Other,
        AuthenticationError,
        CertificateMissingInSystem,
        UnknownValsaLiaError
    }
}
