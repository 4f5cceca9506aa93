/*
 * Three ordered levels with implicit values: Supported 0, Warning 1, Critical 2.
 */
using System.Diagnostics.CodeAnalysis;

namespace CalsaTra.ServiceContracts.AppVersioning.ServiceMessages
{
    public enum SupportabilityLevel
    {
        Supported,
        Warning,
        Critical
    }
}
