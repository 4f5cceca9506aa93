using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.Settings.AppMessages
{
    [ExcludeFromCodeCoverage]
    public class OverwriteFavoriteGatewaysSettingCmd : IAppCommand
    {
        public List<string> NewValue { get; set; }
    }
}
