using CalsaTra.ServiceContracts.Exceptions;

namespace CalsaTra.ServiceContracts.User.Exceptions
{
    public class InvalidMultiFactorSetupTokenException : ServerHandledException
    {
    }
}
