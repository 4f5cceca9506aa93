using CalsaTra.ServiceContracts.Exceptions;

namespace CalsaTra.ServiceContracts.LoginFlow.Exceptions
{
    public class DeviceLimitReachedException : ServerHandledException
    {
    }
}
