using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain2.LoginFlow;
using CalsaTra.Infra.EventsFromService;
using System.Linq;
using ServiceMustEnterMfaCmd = CalsaTra.ServiceContracts.LoginFlow.ServiceMessages.MustEnterMfaCmd;

namespace CalsaTra.Infra.LoginFlow.ServiceEventsMappers
{
    public class MustEnterMfaEventMapper
        : EventMapperBase<ServiceMustEnterMfaCmd, MustEnterMfaCmd>
    {
        public MustEnterMfaEventMapper(IEvents events, IMessagingServer serviceEvents)
            : base(events, serviceEvents)
        {
        }

        /// <summary>
        /// Each offered method goes through MapHelper, which throws on a method it does not know.
        /// </summary>
        protected override MustEnterMfaCmd Make(ServiceMustEnterMfaCmd source)
        {
            return new MustEnterMfaCmd(source.SupportedMfaList.Select(MapHelper.Map).ToList());
        }
    }
}
