/*
 * Base class for login screens that each handle one authentication method type. The login window
 * picks a screen by AuthenticationType, gives it the organization id through SetConfig, and can
 * start it automatically.
 */
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Analytics;
using CalsaTra.Domain2.LoginFlow;
using CalsaTra.General.Screens;

namespace CalsaTra.Authentication
{
    public abstract class B2BSingleAuthenticationTypeScreen : B2BScreen
    {
        public abstract AuthenticationMethodType AuthenticationType { get; }
        public abstract Task AutoStartFromLoginMethodSelectAsync();

        protected B2BSingleAuthenticationTypeScreen(IEvents events, ILog log, IAnalytics analytics)
            : base(events, log, analytics)
        {
        }

        public virtual void SetConfig(string organizationId)
        {
        }

        /// <summary>
        /// A void entry point that runs the async auto-start without returning its task to the
        /// caller.
        /// </summary>
        public async void AutoStartFromLoginMethodSelect()
        {
            await AutoStartFromLoginMethodSelectAsync();
        }
    }
}
