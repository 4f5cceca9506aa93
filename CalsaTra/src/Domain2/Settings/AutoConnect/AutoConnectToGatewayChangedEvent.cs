/*
 * Forceable setting change event whose value type is an optional gateway.
 */
using DalnoTro.Utils;
using CalsaTra.Domain2.Gateways;

namespace CalsaTra.Domain2.Settings.AutoConnect;

public class AutoConnectToGatewayChangedEvent : ForceableSettingChangedEvent<Option<Gateway>>
{
    public AutoConnectToGatewayChangedEvent(Option<Gateway> newValue, bool isForced) : base(newValue, isForced) { }
}
