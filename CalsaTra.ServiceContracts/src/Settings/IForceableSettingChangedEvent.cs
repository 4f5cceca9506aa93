/*
 * Contract for setting events that carry a writable IsForced flag.
 */
using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.AlwaysOnVpn.ServiceMessages;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.Settings
{
    public interface IForceableSettingChangedEvent
    {
        bool IsForced { get; set; }
    }
}
