using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Dialogs;
using CalsaTra.Domain2.KillSwitch;
using CalsaTra.Resources;

namespace CalsaTra.Infra.KillSwitch
{
    /// <summary>
    /// Tells the user the service could not turn the kill switch on or off. A missing kill switch
    /// file asks for a reinstall; otherwise the service's error text is shown.
    /// </summary>
    public class KillSwitchFailedHandler : IListen<KillSwitchFailedEvent>
    {
        private readonly IDialogs _dialogs;

        public KillSwitchFailedHandler(IDialogs dialogs)
        {
            _dialogs = dialogs;
        }

        public Task Handle(KillSwitchFailedEvent e)
        {
            Expression<Func<string>> title = () => Texts.KillSwitchFailedDisableTitle;
            if (e.FailedToEnable)
            {
                title = () => Texts.KillSwitchFailedEnableTitle;
            }

            return _dialogs.ShowErrorDefaultDescription(
                title,
                errorDescription: e.IsKillSwitchFileNotFound ? Texts.FileCorruptedErrorTryReinstall : e.ExceptionInfo);
        }
    }
}
