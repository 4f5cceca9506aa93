using CalsaTra.ServiceContracts.Vpn.Models;

namespace CalsaTra.Service.Domain.Vpn.ValsaLia
{
    /// <summary>
    /// ValsaLia connection; it can also remove its adapter and generate a private and public key
    /// pair.
    /// </summary>
    public interface IValsaLiaConnection : IVpnConnectionBase<ValsaLiaConnectionConfig, ValsaLiaError>
    {
        void RemoveAdapter(string initiatorWindowsUsername);
        (string PrivateKey, string PublicKey) GenerateKeys();
    }
}
