/*
 * Command that carries the wrapped forceable setting changes the app acknowledges.
 */
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.Settings.AppMessages
{
    public class AcknowledgeSettingsChangeCmd : IAppCommand
    {
        public ForceableSettingWrapper[] AcknowledgedSettings { get; set; }
    }
}
