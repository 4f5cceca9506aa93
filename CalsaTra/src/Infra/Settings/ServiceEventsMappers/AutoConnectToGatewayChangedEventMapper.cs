/*
 * Converts the service's auto-connect gateway change message into the domain event, turning the
 * two-level nullable gateway value into a single gateway option before handing it to the shared
 * mapper base.
 */
using CalsaTra.ServiceContracts.Serialization;
using ServiceMessages = CalsaTra.ServiceContracts.Settings.ServiceMessages;

namespace CalsaTra.Infra.Settings.ServiceEventsMappers
{
    public class AutoConnectToGatewayChangedEventMapper : CalsaTra.Infra.EventsFromService.EventMapperBase<ServiceMessages.AutoConnectToGatewayChangedEvent, Domain2.Settings.AutoConnect.AutoConnectToGatewayChangedEvent>
    {
        public AutoConnectToGatewayChangedEventMapper(
            Common.Domain.Events.IEvents events,
            CalsaTra.Infra.EventsFromService.IMessagingServer serviceEvents
            ) : base(events, serviceEvents)
        {
        }

        protected override Domain2.Settings.AutoConnect.AutoConnectToGatewayChangedEvent Make(ServiceMessages.AutoConnectToGatewayChangedEvent source)
        {
            // An unset NewValue gives None, and a set NewValue with an empty inner value also
            // gives None; only when both layers hold a value is it mapped by MapHelper.Map into a
            // Gateway, and the cast gives that branch the same Option type as the None branches,
            // as the conditional operator requires.
            return new Domain2.Settings.AutoConnect.AutoConnectToGatewayChangedEvent(
                    !source.NewValue.HasValue
                    ? DalnoTro.Utils.Option<Domain2.Gateways.Gateway>.None
                    : source.NewValue.Value.HasValue
                      ? (DalnoTro.Utils.Option<Domain2.Gateways.Gateway>)MapHelper.Map(source.NewValue.Value.Value)
                      : DalnoTro.Utils.Option<Domain2.Gateways.Gateway>.None,
                    source.IsForced
                );
        }
    }
}
