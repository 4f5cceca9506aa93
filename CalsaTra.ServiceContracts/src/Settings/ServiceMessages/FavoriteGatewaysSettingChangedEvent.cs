using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;
using CalsaTra.ServiceContracts.Serialization;

namespace CalsaTra.ServiceContracts.Settings.ServiceMessages
{
    /// <summary>
    /// Tells the app the favorite gateways have changed and whether they are forced.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class FavoriteGatewaysSettingChangedEvent : IServiceMessage
    {
        public SerializableOption<List<string>> NewValue { get; set; }
        public bool IsForced { get; set; }
    }
}
