/*
 * Service message listing the wrapped forceable setting changes that are still unacknowledged.
 */
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.Settings.ServiceMessages
{
    public class NotAcknowledgedForceableSettingsChangedEvent : IServiceMessage
    {
        public ForceableSettingWrapper[] NotAcknowledgedEvents { get; set; }
    }
}
