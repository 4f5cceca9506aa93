// Stand-in for the maker's Melranex.Common.Validation.FileSigning library: only the members this repository calls.
namespace Melranex.Common.Validation.FileSigning;

/// <summary>
/// The certificate a downloaded file must be signed with.
/// </summary>
public class CertificateInfo
{
    public CertificateInfo(string thumbprint, string name, string issuerOid)
    {
        Thumbprint = thumbprint;
        Name = name;
        IssuerOid = issuerOid;
    }

    public string Thumbprint { get; }

    public string Name { get; }

    public string IssuerOid { get; }
}
