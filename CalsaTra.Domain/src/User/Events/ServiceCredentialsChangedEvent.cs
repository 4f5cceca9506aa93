using DalnoTro.Utils;
using CalsaTra.Domain.Api.Models;

namespace CalsaTra.Domain.User.Events
{
    /// <summary>
    /// NewValue is null when the credentials were removed. OldValue is the value the previous
    /// event of this kind carried, so listeners can tell a first value from a change.
    /// </summary>
    public class ServiceCredentialsChangedEvent
    {
        private static ServiceCredentials _lastValue;

        public ServiceCredentialsChangedEvent(Option<ServiceCredentials> newValue)
        {
            NewValue = newValue.IfNull(null);
            OldValue = _lastValue;
            _lastValue = NewValue;
        }

        public ServiceCredentials NewValue { get; }

        public ServiceCredentials OldValue { get; }
    }
}
