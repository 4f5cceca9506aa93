/*
 * Wraps the login address sent by the service into the app's RedirectUserToLoginUriCmd, copying
 * the Uri as given with no check here. Make is the only override, and the constructor only
 * forwards the event bus and the service message source to EventMapperBase.
 */
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain2.LoginFlow;
using CalsaTra.Infra.EventsFromService;
using ServiceRedirectUserToLoginUriCmd = CalsaTra.ServiceContracts.LoginFlow.ServiceMessages.RedirectUserToLoginUriCmd;

namespace CalsaTra.Infra.LoginFlow.ServiceEventsMappers
{
    public class RedirectUserToLoginUriCmdMapper
        : EventMapperBase<ServiceRedirectUserToLoginUriCmd, RedirectUserToLoginUriCmd>
    {
        public RedirectUserToLoginUriCmdMapper(IEvents events, IMessagingServer serviceEvents)
            : base(events, serviceEvents)
        {
        }

        protected override RedirectUserToLoginUriCmd Make(ServiceRedirectUserToLoginUriCmd source)
        {
            return new RedirectUserToLoginUriCmd(source.Uri);
        }
    }
}
