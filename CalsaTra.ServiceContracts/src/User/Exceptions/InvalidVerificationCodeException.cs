using CalsaTra.ServiceContracts.Exceptions;

namespace CalsaTra.ServiceContracts.User.Exceptions
{
    /// <summary>
    /// The verification code the user entered was refused.
    /// </summary>
    public class InvalidVerificationCodeException : ServerHandledException
    {
    }
}
