/*
 * Disables one MFA method for the given verification type and returns a bool result.
 */
using System.Threading.Tasks;
using CalsaTra.Domain2.User;

namespace CalsaTra.Domain2.MfaShared
{
    public interface IMfaDisable
    {
        Task<bool> DisableMfaMethod(MfaType mfaType, VerificationType verificationType);
    }
}
