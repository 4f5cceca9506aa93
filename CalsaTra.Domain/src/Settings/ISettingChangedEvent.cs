namespace CalsaTra.Domain.Settings
{
    /// <summary>
    /// A change of a setting's value.
    /// </summary>
    public interface ISettingChangedEvent
    {
        /// <summary>
        /// The value is untyped so that handlers treat all setting changes alike.
        /// </summary>
        object NonGenericNewValue { get; }
    }
}
