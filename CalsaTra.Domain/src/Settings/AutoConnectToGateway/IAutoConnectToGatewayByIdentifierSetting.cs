using System.Threading.Tasks;

namespace CalsaTra.Domain.Settings.AutoConnectToGateway
{
    /// <summary>
    /// Sets the auto-connect gateway by its identifier.
    /// </summary>
    public interface IAutoConnectToGatewayByIdentifierSetting
    {
        Task Overwrite(string gatewayIdentifier);
    }
}
