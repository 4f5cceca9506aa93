using CalsaTra.ServiceContracts.Exceptions;

namespace CalsaTra.ServiceContracts.User.Exceptions
{
    /// <summary>
    /// Multi-factor setup refused because the code is wrong.
    /// </summary>
    public class InvalidMultiFactorSetupTokenException : ServerHandledException
    {
    }
}
