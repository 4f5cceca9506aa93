/*
 * Setting event whose optional value pairs a Smart Access name with an FQDN, and the pair is
 * compared by value.
 */
using DalnoTro.Utils;

namespace CalsaTra.Domain2.Settings.SmartAccess;

public class SmartAccessDnsNameChangedEvent : SettingChangedEventBase<SmartAccessInfo>
{
    public SmartAccessDnsNameChangedEvent(Option<SmartAccessInfo> newValue, bool isForced) : base(newValue, isForced) { }
}

public class SmartAccessInfo
{
    public SmartAccessInfo(string smartAccessName, string smartAccessFqdn)
    {
        SmartAccessName = smartAccessName;
        SmartAccessFqdn = smartAccessFqdn;
    }

    public string SmartAccessName { get; }
    public string SmartAccessFqdn { get; }

    public override bool Equals(object other)
    {
        return other is SmartAccessInfo smartAccessInfo &&
               smartAccessInfo.SmartAccessName == SmartAccessName &&
               smartAccessInfo.SmartAccessFqdn == SmartAccessFqdn;
    }

    public override int GetHashCode()
    {
        // Hashes the name, uses the FQDN only when the name is null, and falls back to 0 when both
        // are null. Values that are equal under Equals therefore still hash alike.
        return SmartAccessName?.GetHashCode() ?? SmartAccessFqdn?.GetHashCode() ?? 0;
    }
}
