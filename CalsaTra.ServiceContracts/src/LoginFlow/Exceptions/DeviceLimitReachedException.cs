using CalsaTra.ServiceContracts.Exceptions;

namespace CalsaTra.ServiceContracts.LoginFlow.Exceptions
{
    /// <summary>
    /// Sign-in refused because the user has reached the device limit.
    /// </summary>
    public class DeviceLimitReachedException : ServerHandledException
    {
    }
}
