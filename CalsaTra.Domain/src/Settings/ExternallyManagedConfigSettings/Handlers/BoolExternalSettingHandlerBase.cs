/*
 * Applies an external boolean setting by parsing the string and overwriting the wrapped setting.
 * Derived handlers supply only the key. Clearing the locally forced flag is passed straight to the
 * setting.
 */
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Log;

namespace CalsaTra.Domain.Settings.ExternallyManagedConfigSettings.Handlers
{
    public abstract class BoolExternalSettingHandlerBase<T> : IExternalSettingHandler where T : class, ISettingBase<bool>
    {
        private readonly T _setting;
        private readonly ILog _log;

        protected BoolExternalSettingHandlerBase(T setting, ILog log)
        {
            _setting = setting;
            _log = log;
        }

        public abstract string SettingKey { get; }

        public Task Apply(string valueString, bool isForced)
        {
            return SyncTask.Run(() =>
            {
                // bool.TryParse accepts true or false in any case, with surrounding whitespace;
                // anything else, such as 1 or a quoted value, is logged with the key and skipped.
                if (bool.TryParse(valueString, out var settingValue))
                    _setting.Overwrite(settingValue, isForced);
                else
                    _log.Warn($"Failed to parse setting value: {valueString} for key {SettingKey}.");
            });
        }

        public Task RemoveForcedLocallyFlag()
        {
            return _setting.RemoveForcedLocallyFlag();
        }
    }
}
