using System.Threading.Tasks;

namespace CalsaTra.Domain.Settings.AutoConnectToGateway
{
    public interface IAutoConnectToGatewayByIdentifierSetting
    {
        Task Overwrite(string gatewayIdentifier);
    }
}
