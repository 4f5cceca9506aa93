namespace CalsaTra.Domain.Vpn.Models
{
    public enum VpnError
    {
        Other,
        AuthenticationError,
        CertificateMissingInSystem,
        UnknownValsaLiaError
    }
}
