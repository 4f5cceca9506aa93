/*
 * Announces a changed list of favourite gateway identifiers, which can be empty, together with
 * whether the change was forced.
 */
using System.Collections.Generic;
using DalnoTro.Utils;

namespace CalsaTra.Domain.Settings.FavoriteGateways
{
    public class FavoriteGatewaysSettingChangedEvent : SettingChangedEventBase<List<string>>
    {
        public FavoriteGatewaysSettingChangedEvent(Option<List<string>> favoriteGateways, bool isForced) : base(
            favoriteGateways,
            isForced)
        {
        }
    }
}
