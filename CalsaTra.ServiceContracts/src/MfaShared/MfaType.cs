/*
 * MFA kinds with explicit values; Unknown is -1.
 */
using System.Diagnostics.CodeAnalysis;

namespace CalsaTra.ServiceContracts.MfaShared
{
    public enum MfaType
    {
        Unknown = -1,
        Totp = 0,
        Sms = 1,
        Recovery = 2,
    }
}
