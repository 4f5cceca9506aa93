/*
 * Lets a resendable message say whether it replaces another queued message.
 */
namespace CalsaTra.ServiceContracts.Messaging
{
    public interface ISupersedeResendable
    {
        bool IsSuperseding(IServiceMessage message);
    }
}
