namespace CalsaTra.Domain.Settings
{
    public interface ISettingChangedEvent
    {
        /// <summary>
        /// The value is untyped so that handlers treat all setting changes alike.
        /// </summary>
        object NonGenericNewValue { get; }
    }
}
