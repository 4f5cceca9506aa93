/*
 * Setting event whose optional value is a list of strings, passed to the base unchanged along with
 * the forced flag.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using DalnoTro.Utils;

namespace CalsaTra.Domain2.Settings.FavoriteGateways;

public class FavoriteGatewaysSettingChangedEvent : SettingChangedEventBase<List<string>>
{
    public FavoriteGatewaysSettingChangedEvent(Option<List<string>> favoriteGateways, bool isForced) : base(
        favoriteGateways, isForced) { }
}
