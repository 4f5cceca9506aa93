/*
 * Binds the external key WebProtection to the threat block setting. Boolean parsing and
 * overwriting are inherited from BoolExternalSettingHandlerBase.
 */
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Settings.ThreatBlock;

namespace CalsaTra.Domain.Settings.ExternallyManagedConfigSettings.Handlers
{
    public class WebProtectionExternalSettingHandler : BoolExternalSettingHandlerBase<IThreatBlockSetting>
    {
        public WebProtectionExternalSettingHandler(IThreatBlockSetting threatBlockSetting, ILog log) : base(
            threatBlockSetting, log)
        {
        }

        public override string SettingKey => "WebProtection";
    }
}
