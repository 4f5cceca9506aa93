namespace CalsaTra.Domain.Updates
{
    /// <summary>
    /// Represents an event indicating that an optional update is available.
    /// </summary>
    /// <remarks>
    /// This event is triggered in case of an optional update availability. 
    /// </remarks>
    public class OptionalUpdateAvailableEvent : UpdateAvailableEventBase
    {
        /// <inheritdoc cref="UpdateAvailableEventBase.UpdateAvailableEventBase" />
        public OptionalUpdateAvailableEvent(string title, bool isInitiatedByUser)
            : base(title, isInitiatedByUser)
        {
        }
    }
}
