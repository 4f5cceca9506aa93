/*
 * Immutable record of an installer signing certificate (thumbprint, name, issuer OID). Updates
 * hands it to each update adapter check and install call.
 */
namespace CalsaTra.Service.Domain.Update.Models
{
    public class CertificateInfo
    {
        public CertificateInfo(
            string certificateThumbprint,
            string certificateName,
            string issuerOid)
        {
            // The constructor takes the thumbprint before the name, while the properties are
            // declared with the name first.
            CertificateName = certificateName;
            CertificateThumbprint = certificateThumbprint;
            IssuerOid = issuerOid;
        }

        public string CertificateName { get; }
        public string CertificateThumbprint { get; }
        public string IssuerOid { get; }
    }
}
