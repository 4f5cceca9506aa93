using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.Settings.AppMessages
{
    /// <summary>
    /// Asks the service to replace the favorite gateways with the given gateway identifiers.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class OverwriteFavoriteGatewaysSettingCmd : IAppCommand
    {
        public List<string> NewValue { get; set; }
    }
}
