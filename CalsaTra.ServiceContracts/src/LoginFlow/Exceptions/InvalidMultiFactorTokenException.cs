using CalsaTra.ServiceContracts.Exceptions;

namespace CalsaTra.ServiceContracts.LoginFlow.Exceptions
{
    /// <summary>
    /// Sign-in refused because the multi-factor code is wrong.
    /// </summary>
    public class InvalidMultiFactorTokenException : ServerHandledException
    {
    }
}
