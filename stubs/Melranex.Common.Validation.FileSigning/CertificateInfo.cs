// Stand-in for the maker's Melranex.Common.Validation.FileSigning library: only the members this repository calls.
namespace Melranex.Common.Validation.FileSigning;

/// <summary>
/// The certificate a downloaded file must be signed with; the updater stand-in checks no signature.
/// </summary>
public class CertificateInfo
{
    public CertificateInfo(string thumbprint, string name, string issuerOid)
    {
    }
}
