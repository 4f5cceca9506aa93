using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain2.Service;
using CalsaTra.Resources;

namespace CalsaTra.Dialogs.EventsHandlers
{
    /// <summary>
    /// Tells the user the background service cannot be reached. When it is not running, the dialog
    /// offers to start it; when it runs but failed to answer, only the error is shown.
    /// </summary>
    public class ServiceNotRunningHandler : IListen<ServiceFailureEvent>
    {
        private readonly IDialogs _dialogs;
        private readonly IService _service;

        public ServiceNotRunningHandler(IDialogs dialogs, IService service)
        {
            _dialogs = dialogs;
            _service = service;
        }

        public Task Handle(ServiceFailureEvent e)
        {
            if (e.IsServiceRunning)
            {
                return _dialogs.ShowError(
                    () => Texts.ErrorBackgroundServiceCommunicationFailure,
                    description: () => Texts.ErrorBackgroundServiceCommunicationFailureDescription);
            }

            return _dialogs.Show(new GeneralDialogViewModel(
                () => Texts.ErrorBackgroundServiceNotRunning,
                description: () => Texts.ErrorBackgroundServiceNotRunningDescription,
                primaryButtonText: () => Texts.ButtonStartService,
                secondaryButtonText: () => Texts.ButtonClose,
                primaryButtonAction: _service.Restart));
        }
    }
}
