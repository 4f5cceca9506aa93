using DalnoTro.Utils;
using CalsaTra.Domain.Api.Models;

namespace CalsaTra.Domain.Settings.AutoConnectToGateway
{
    /// <summary>
    /// Write access to the gateway used for automatic connects.
    /// </summary>
    public interface IAutoConnectToGatewaySetting : ISettingBase<Option<Gateway>>
    {
    }
}
