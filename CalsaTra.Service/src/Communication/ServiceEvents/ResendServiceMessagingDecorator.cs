/*
 * Wraps another messaging client and keeps the latest resendable message of each type, replaying
 * them all when AppStartedEvent arrives. Send and the replay take the same async lock, so they
 * never interleave and the list is not changed while being enumerated.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain.AppLifeCycle;
using CalsaTra.ServiceContracts.Messaging;
using DalnoTro.Utils;

namespace CalsaTra.Service.Communication.ServiceEvents
{
    public class ResendServiceMessagingDecorator : IMessagingClient, IListen<AppStartedEvent>
    {
        private readonly IMessagingClient _decorated;
        private readonly List<IServiceMessage> _messagesToResend;
        private readonly AsyncLock _lock;

        public ResendServiceMessagingDecorator(IMessagingClient decorated)
        {
            _decorated = decorated;
            _messagesToResend = new List<IServiceMessage>();
            _lock = new AsyncLock();
        }

        public async Task Send<T>(T message) where T : IServiceMessage
        {
            using (await _lock.LockAsync())
            {
                await _decorated.Send(message);
                // Stored only after the inner Send completes; if it throws, the list stays as it
                // was.
                SaveLastMessage(message);
            }
        }

        public async Task Handle(AppStartedEvent e)
        {
            using (await _lock.LockAsync())
            {
                foreach (IServiceMessage message in _messagesToResend)
                {
                    await _decorated.Send(message);
                }
            }
        }

        private void SaveLastMessage(IServiceMessage newMessage)
        {
            var newSupersedingMessage = newMessage as ISupersedeResendable;
            // Example: sending a second X removes the stored X; if the new message is
            // ISupersedeResendable, stored messages its IsSuperseding accepts go too.
            _messagesToResend.RemoveAll(messageToResend =>
                newSupersedingMessage?.IsSuperseding(messageToResend) == true ||
                messageToResend.GetType() == newMessage.GetType());

            // INotResendable messages still clear entries above but are not stored.
            if (newMessage is INotResendable == false)
            {
                _messagesToResend.Add(newMessage);
            }
        }
    }
}
