using System.Collections.Generic;
using System.Threading.Tasks;

namespace CalsaTra.Domain.Settings.FavoriteGateways
{
    /// <summary>
    /// Replaces the list of favourite gateway identifiers.
    /// </summary>
    public interface IFavoriteGatewaysSetting
    {
        Task Overwrite(List<string> newValue);
    }
}
