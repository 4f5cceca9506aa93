using System.Collections.Generic;
using System.Threading.Tasks;

namespace CalsaTra.Domain.Settings.FavoriteGateways
{
    public interface IFavoriteGatewaysSetting
    {
        Task Overwrite(List<string> newValue);
    }
}
