/*
 * Reacts to a failed update with a dialog that offers to try again or to cancel. Only a result of
 * exactly true starts a new update check; false or null leaves things as they are.
 */
using System;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain2.Updates;

namespace CalsaTra.Dialogs.EventsHandlers
{
    public class UpdateFailedHandler : IListen<UpdateFailedEvent>
    {
        private readonly IDialogs _dialogs;
        private readonly IUpdates _updates;

        public UpdateFailedHandler(IDialogs dialogs, IUpdates updates)
        {
            _dialogs = dialogs;
            _updates = updates;
        }

        public async Task Handle(UpdateFailedEvent e)
        {
            if (await _dialogs.Show(new GeneralDialogViewModel(
                () => Resources.Texts.ErrorUpdateFailed,
                primaryButtonText: () => Resources.Texts.ButtonTryAgain,
                secondaryButtonText: () => Resources.Texts.ButtonCancel)) == true)
            {
                await _updates.CheckForUpdate();
            }
        }
    }
}
