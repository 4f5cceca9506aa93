/*
 * Exposes one operation that turns LAN access on or off by forwarding to the injected setting
 * inside LogException; disposal has nothing to release.
 */
using System.ServiceModel;
using CalsaTra.Common.Domain.Log;
using CalsaTra.ServiceContracts.LanAccess;
using CalsaTra.Service.Domain.Settings.LanAccess;
using CalsaTra.Common.Domain.Exceptions;

namespace CalsaTra.Service.Communication.LanAccess
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single, IncludeExceptionDetailInFaults = true)]
    public class LanAccessService : ExceptionLoggingServiceBase, ILanAccessService
    {
        private readonly ILanAccessSetting _setting;

        public LanAccessService(ILanAccessSetting setting, ILog log) : base(log)
        {
            _setting = setting;
        }

        public void SetIsEnabled(bool isEnabled)
        {
            // The setting's SetIsEnabled returns a Task, and the lambda hands that Task to
            // LogException; this void method returns nothing to its caller.
            LogException(() => _setting.SetIsEnabled(isEnabled));
        }

        protected override void UnsafeDispose()
        {
        }
    }
}
