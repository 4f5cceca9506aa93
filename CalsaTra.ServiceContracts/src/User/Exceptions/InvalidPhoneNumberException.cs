using CalsaTra.ServiceContracts.Exceptions;

namespace CalsaTra.ServiceContracts.User.Exceptions
{
    /// <summary>
    /// The phone number given for SMS multi-factor was refused.
    /// </summary>
    public class InvalidPhoneNumberException : ServerHandledException
    {
    }
}
