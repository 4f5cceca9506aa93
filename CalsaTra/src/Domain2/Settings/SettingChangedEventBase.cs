/*
 * Base for setting-change events: it stores the optional new value and the forced flag given at
 * construction.
 */
using DalnoTro.Utils;

namespace CalsaTra.Domain2.Settings
{
    public abstract class SettingChangedEventBase<T> : ISettingChangedEvent
    {
        protected SettingChangedEventBase(Option<T> newValue, bool isForced)
        {
            NewValue = newValue;
            IsForced = isForced;
        }

        public Option<T> NewValue { get; }

        public bool IsForced { get; }

        /// <summary>
        /// Untyped view of the value, obtained through Option's conversion to T.
        /// </summary>
        public object NonGenericNewValue => (T) NewValue;
    }
}
