using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.Settings.AppMessages
{
    [ExcludeFromCodeCoverage]
    public class SetIsAutoStartEnabledSettingCmd : IAppCommand
    {
        public bool NewValue { get; set; }
    }
}
