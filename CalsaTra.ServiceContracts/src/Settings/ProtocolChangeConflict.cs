/*
 * Explicit values; None = 0 means no conflict and is also the default.
 */
using System.Diagnostics.CodeAnalysis;

namespace CalsaTra.ServiceContracts.Settings
{
    public enum ProtocolChangeConflict
    {
        None = 0,
        CurrentlyConnected = 1,
        NoProtocolOnCurrentlyConnected = 2    
    }
}
