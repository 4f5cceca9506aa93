/*
 * Immutable holder for a certificate thumbprint, name and issuer OID, which is passed to the
 * update adapter for download checks and the installer file.
 */
namespace CalsaTra.Service.Update.Models
{
    public class CertificateInfo
    {
        public CertificateInfo(string certificateThumbprint, string certificateName, string issuerOid)
        {
            CertificateName = certificateName;
            CertificateThumbprint = certificateThumbprint;
            IssuerOid = issuerOid;
        }


        public string CertificateName { get; }
        public string CertificateThumbprint { get; }
        public string IssuerOid { get; }
    }
}
