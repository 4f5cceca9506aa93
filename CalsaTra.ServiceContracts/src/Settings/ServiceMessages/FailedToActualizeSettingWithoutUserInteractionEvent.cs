using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.Settings.ServiceMessages
{
    /// <summary>
    /// Tells the app the service could not apply a setting on its own, with the error text.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class FailedToActualizeSettingWithoutUserInteractionEvent : IServiceMessage
    {
        public enum FailedActionType { IsAutoStartEnabledSetting, Other }

        public FailedActionType FailedAction { get; set; }
        public string ExceptionToString { get; set; }
    }
}
