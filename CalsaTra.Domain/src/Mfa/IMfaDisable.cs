/*
 * Disables an MFA method, given its MFA type and verification type; returns a bool.
 */
using System.Threading.Tasks;
using CalsaTra.Domain.Api.Models;

namespace CalsaTra.Domain.Mfa
{
    public interface IMfaDisable
    {
        Task<bool> DisableMfaMethod(MfaType mfaType, VerificationType verificationType);
    }
}
