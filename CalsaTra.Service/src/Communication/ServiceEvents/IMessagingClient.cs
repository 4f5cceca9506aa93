/*
 * Sends one outgoing message, limited by constraint to IServiceMessage types.
 */
using CalsaTra.ServiceContracts.Messaging;
using System.Threading.Tasks;

namespace CalsaTra.Service.Communication.ServiceEvents
{
    public interface IMessagingClient
    {
        Task Send<T>(T message)
            where T : IServiceMessage;
    }
}
