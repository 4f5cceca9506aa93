using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.DeviceSecurityPosture.AppMessages
{
    /// <summary>
    /// Start DSP a blocking process if turned on, or immediately ready.
    /// This command is originated from WoL command as well as on application start.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class ForceDspCurrentStatusCheckCmd : IAppCommand
    {
    }
}
