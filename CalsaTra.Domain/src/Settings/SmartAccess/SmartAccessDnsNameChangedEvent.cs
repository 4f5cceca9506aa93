/*
 * Change event for SmartAccess information, carrying the new value, which can be empty, and its
 * forced flag.
 */
using DalnoTro.Utils;
using CalsaTra.Domain.Api.Models;

namespace CalsaTra.Domain.Settings.SmartAccess
{
    public class SmartAccessDnsNameChangedEvent : SettingChangedEventBase<SmartAccessInfo>
    {
        public SmartAccessDnsNameChangedEvent(Option<SmartAccessInfo> newValue, bool isForced)
            : base(newValue, isForced)
        {
        }
    }
}
