using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;
using CalsaTra.ServiceContracts.Serialization;

namespace CalsaTra.ServiceContracts.Settings.ServiceMessages
{
    [ExcludeFromCodeCoverage]
    public class FavoriteGatewaysSettingChangedEvent : IServiceMessage
    {
        public SerializableOption<List<string>> NewValue { get; set; }
        public bool IsForced { get; set; }
    }
}
