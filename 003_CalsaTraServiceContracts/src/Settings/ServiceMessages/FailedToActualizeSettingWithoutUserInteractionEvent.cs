using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.Settings.ServiceMessages
{
    [ExcludeFromCodeCoverage]
    public class FailedToActualizeSettingWithoutUserInteractionEvent : IServiceMessage
    {
        public enum FailedActionType { IsAutoStartEnabledSetting, Other }

        public FailedActionType FailedAction { get; set; }
        public string ExceptionToString { get; set; }
    }
}
