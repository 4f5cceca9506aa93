using DalnoTro.Utils;
using CalsaTra.Domain.Api.Models;

namespace CalsaTra.Domain.Settings.AutoConnectToGateway
{
    public interface IAutoConnectToGatewaySetting : ISettingBase<Option<Gateway>>
    {
    }
}
