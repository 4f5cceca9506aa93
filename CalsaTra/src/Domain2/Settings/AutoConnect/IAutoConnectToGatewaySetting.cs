/*
 * Replaces the auto-connect gateway setting; it takes an Option, so the new value may be written
 * with or without a gateway.
 */
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Domain2.Gateways;

namespace CalsaTra.Domain2.Settings.AutoConnect
{
    public interface IAutoConnectToGatewaySetting
    {
        Task Overwrite(Option<Gateway> newValue);
    }
}
