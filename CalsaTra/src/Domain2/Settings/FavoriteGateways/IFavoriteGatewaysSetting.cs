/*
 * Contract that replaces the favorite gateways with a whole new list of strings.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CalsaTra.Domain2.Settings.FavoriteGateways
{
    public interface IFavoriteGatewaysSetting
    {
        Task Overwrite(List<string> newValue);
    }
}
