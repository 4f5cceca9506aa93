/*
 * Presents update offers to the user as one dialog at a time. Optional and forced update events
 * both go through ShowUpdateDialog, which first closes the dialog it opened before, then opens a
 * new one and remembers it in _currentlyOpenDialog. A no-updates event closes that dialog. Forced
 * offers that the user did not start also raise an OS notification with the time left. The
 * dialog's buttons either start the update or only forget the dialog, and forced offers carry a
 * countdown driven by the injected timer and clock.
 */
using System;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.DateTime;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain2.Timer;
using CalsaTra.Domain2.Updates;
using CalsaTra.OsNotifications;
using CalsaTra.Styles.LogoIcons;
using DalnoTro.Utils;

namespace CalsaTra.Dialogs.EventsHandlers
{
    public class UpdateAvailableHandler : IListen<OptionalUpdateAvailableEvent>,
        IListen<ForcedUpdateAvailableEvent>,
        IListen<NoUpdatesEvent>
    {
        private readonly IDialogs _dialogs;
        private readonly IUpdates _update;
        private readonly IOsNotifications _notifications;
        private readonly IPeriodicTimer _timerForCountdownVm;
        private readonly IDateTime _dateTime;

        /// <summary>
        /// The dialog this handler last opened; it is null before any dialog is shown and after one
        /// of its buttons is used.
        /// </summary>
        private GeneralDialogViewModel? _currentlyOpenDialog;

        public UpdateAvailableHandler(IDialogs dialogs, IUpdates update, IOsNotifications notifications,
            IPeriodicTimer timerForCountdownVm, IDateTime dateTime)
        {
            _dialogs = dialogs;
            _update = update;
            _notifications = notifications;
            _timerForCountdownVm = timerForCountdownVm;
            _dateTime = dateTime;
        }

        public Task Handle(OptionalUpdateAvailableEvent e)
        {
            return ShowUpdateDialog(e.Title);
        }

        public async Task Handle(ForcedUpdateAvailableEvent e)
        {
            // User-started checks skip the OS notification and only show the dialog.
            if (!e.IsInitiatedByUser)
            {
                ShowNotification(e.LeftUntilForced);
            }

            await ShowUpdateDialog(e.Title, e.LeftUntilForced, e.IsLastCall);
        }

        public Task Handle(NoUpdatesEvent e)
        {
            return CloseUpdateDialog();
        }

        /// <summary>
        /// leftUntilForced null means an optional update: no countdown and the optional
        /// description. On the last call the dismiss button is dropped.
        /// </summary>
        private async Task ShowUpdateDialog(string title, TimeSpan? leftUntilForced = null, bool isLastCall = false)
        {
            // The old dialog is replaced, not stacked: a repeated event, such as a later forced
            // event with less time left, swaps it for a new one.
            await CloseUpdateDialog();

            // The field is set before Show is awaited, so a later event can close this dialog
            // while it is still open. With no time left the description is the optional text; with
            // time left it is the last-call or the forced text, and the title fills its format
            // placeholder. Only forced offers get a CountdownViewModel.
            await _dialogs.Show(_currentlyOpenDialog = new GeneralDialogViewModel(
                () => Resources.Texts.NewAppVersionAvailable,
                primaryButtonText: () => Resources.Texts.ButtonUpdateNow,
                secondaryButtonText: isLastCall ? null : () => Resources.Texts.ButtonRemindMeLater,
                description: leftUntilForced.HasValue
                    ? (isLastCall
                        ? () => Resources.Texts.NewAppVersionAvailableLastCallDescription
                        : () => Resources.Texts.NewAppVersionAvailableForcedDescription)
                    : () => Resources.Texts.NewAppVersionAvailableOptionalDescription,
                descriptionStringFormatParams: new object[] { title },
                primaryButtonAction: async () =>
                {
                    // Cleared before the update starts, so a later event does not try to close a
                    // dialog that has already been answered.
                    _currentlyOpenDialog = null;
                    await _update.StartUpdate();
                },
                secondaryButtonAction: () => SyncTask.Run(() => _currentlyOpenDialog = null),
                countdownVm: leftUntilForced is null
                    ? null
                    : new CountdownViewModel(
                        leftUntilForced.Value,
                        Resources.Texts.NewAppVersionAvailableForcedCountdownDescription,
                        Resources.Texts.NewAppVersionAvailableForcedCountdownEndedDescription,
                        _dateTime,
                        _timerForCountdownVm)));
        }

        /// <summary>
        /// Asks the remembered dialog to close with result false; if no dialog is remembered, it
        /// does nothing.
        /// </summary>
        private async Task CloseUpdateDialog()
        {
            if (_currentlyOpenDialog is not null)
            {
                await _currentlyOpenDialog.TryCloseAsync(false);
            }
        }

        private void ShowNotification(TimeSpan leftUntilForced)
        {
            // The remaining time is passed through RoundToNearest with a one-second step before it
            // is formatted into the message.
            _notifications.Show(
                () => Resources.Texts.NewAppVersionAvailableForcedNotificationMessage,
                title: () => Resources.Texts.NewAppVersionAvailableForcedNotificationTitle,
                messageStringFormatParams: new object[] { leftUntilForced.RoundToNearest(TimeSpan.FromSeconds(1)) },
                customIconRelativePath: LogoIconsPaths.Warning);
        }
    }
}
