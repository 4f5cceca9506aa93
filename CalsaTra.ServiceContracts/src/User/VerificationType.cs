/*
 * Two verification kinds with fixed values 0 and 1.
 */
using System.Diagnostics.CodeAnalysis;

namespace CalsaTra.ServiceContracts.User
{
    public enum VerificationType
    {
        EmailCode = 0,
        Password = 1
    }
}
