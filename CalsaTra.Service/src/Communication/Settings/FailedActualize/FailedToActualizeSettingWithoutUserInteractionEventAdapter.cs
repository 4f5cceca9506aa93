using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain.Settings;
using CalsaTra.Domain.Settings.AutoStart;
using CalsaTra.Service.Communication.ServiceEvents;
using FailedActionType = CalsaTra.ServiceContracts.Settings.ServiceMessages.FailedToActualizeSettingWithoutUserInteractionEvent.FailedActionType;

namespace CalsaTra.Service.Communication.Settings.FailedActualize
{
    /// <summary>
    /// Tells the app that a setting could not be applied on its own, for example auto start, so
    /// the app can ask the user. The exception travels as text only.
    /// </summary>
    public class FailedToActualizeSettingWithoutUserInteractionEventAdapter : ServiceMessageAdapterBase,
        IListen<FailedToActualizeSettingWithoutUserInteractionEvent>
    {
        public FailedToActualizeSettingWithoutUserInteractionEventAdapter(IMessagingClient messagingClient) : base(messagingClient) { }

        public Task Handle(FailedToActualizeSettingWithoutUserInteractionEvent e)
        {
            var message = new ServiceContracts.Settings.ServiceMessages.FailedToActualizeSettingWithoutUserInteractionEvent
            {
                FailedAction = e.Sender is IIsAutoStartEnabledSetting
                    ? FailedActionType.IsAutoStartEnabledSetting
                    : FailedActionType.Other,
                ExceptionToString = e.Exception.ToString(),
            };

            return Send(message);
        }
    }
}
