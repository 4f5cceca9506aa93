/*
 * Backs a settings screen where the user picks a VPN protocol. Two domain events drive what it
 * shows: one sets the list of selectable protocols, the other reports the protocol actually in
 * effect. A user pick is displayed at once and checked for a conflict with the current connection.
 * Depending on the conflict, the change is either applied or put behind a confirmation dialog.
 * Afterwards the display is reset to the last reported protocol, so the UI shows a change only
 * once the setting reports it back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using ILog = CalsaTra.Common.Domain.Log.ILog;
using CalsaTra.Dialogs;
using CalsaTra.Domain.Analytics;
using CalsaTra.Domain.Analytics.Requests;
using CalsaTra.Domain2.Exceptions;
using CalsaTra.Domain2.Settings.VpnProtocol;
using CalsaTra.Resources;

namespace CalsaTra.Settings
{
    public class VpnProtocolSettingsViewModel : SettingsScreen,
        IListen<VpnProtocolSettingChangedEvent>,
        IListen<DisabledVpnProtocolsChangedEvent>
    {
        private readonly IVpnProtocolSetting _vpnProtocolSetting;
        private readonly IDialogs _dialogs;

        /// <summary>
        /// Protocol last reported by VpnProtocolSettingChangedEvent; SelectProtocol restores the
        /// display to it when it finishes. Until the first event arrives it holds the enum's
        /// default value.
        /// </summary>
        private VpnProtocolSettingSelection _actualProtocol;
        private List<VpnProtocolSettingSelection> _specificProtocols;
        private VpnProtocolSettingSelection _uiSelectedProtocol;
        private bool _isProtocolSelectionEditable;

        public VpnProtocolSettingsViewModel(
            IEvents events,
            ILog log,
            IAnalytics analytics,
            IVpnProtocolSetting vpnProtocolSettings,
            IDialogs dialogs)
            : base(events, log, analytics)
        {
            _vpnProtocolSetting = vpnProtocolSettings;

            _dialogs = dialogs;

            DisplayName = Texts.VpnProtocolSettingsTitle;

            // Starts with every listable protocol, nothing disabled, until a
            // DisabledVpnProtocolsChangedEvent narrows the list.
            SpecificProtocols = GetVpnProtocolSettingSelectionValues(Array.Empty<VpnProtocolSettingSelection>());
        }

        public List<VpnProtocolSettingSelection> SpecificProtocols
        {
            get => _specificProtocols;
            private set => Set(ref _specificProtocols, value);
        }

        public VpnProtocolSettingSelection UiSelectedProtocol
        {
            get => _uiSelectedProtocol;
            private set => Set(ref _uiSelectedProtocol, value);
        }

        public bool IsProtocolSelectionEditable
        {
            get => _isProtocolSelectionEditable;
            private set => Set(ref _isProtocolSelectionEditable, value);
        }


        public async Task SelectProtocol(VpnProtocolSettingSelection protocol)
        {
            // Picking the already shown protocol skips the conflict check and dialogs entirely;
            // the notification only makes bound controls re-read the unchanged value.
            if (protocol == UiSelectedProtocol)
            {
                NotifyOfPropertyChange(() => UiSelectedProtocol); // Refresh UI

                return;
            }

            // Shown immediately so the pick stays visible while the conflict check and any dialog
            // are pending.
            UiSelectedProtocol = protocol;

            try
            {
                var conflict = await _vpnProtocolSetting.GetConflict(protocol);

                switch (conflict)
                {
                    case ProtocolChangeConflict.None:
                        await TrySetProtocol(protocol, conflict);

                        break;

                    case ProtocolChangeConflict.CurrentlyConnected:
                        // The setter is passed to the dialog as its primary button action, so it
                        // runs only from that dialog, with the conflict forwarded to
                        // SetVpnProtocol.
                        await ShowReconnectNeededDialog(
                            async () => { await TrySetProtocol(protocol, conflict); });

                        break;

                    case ProtocolChangeConflict.NoProtocolOnCurrentlyConnected:
                        await ShowNoProtocolOnCurrentServerDialog(
                            async () => { await TrySetProtocol(protocol, conflict); });

                        break;

                    default:
                        // A conflict value not handled above shows an error and leaves the setting
                        // untouched.
                        await ShowUnsupportedConflictDialog(conflict);

                        break;
                }
            }
            finally
            {
                // Runs even when GetConflict or a dialog throws, or when the dialog is dismissed,
                // so an unapplied pick never stays on screen.
                UiSelectedProtocol = _actualProtocol;
            }
        }

        public Task Handle(VpnProtocolSettingChangedEvent e) =>
            SyncTask.Run(() =>
            {
                // A forced protocol locks the selection so the user cannot edit it.
                IsProtocolSelectionEditable = !e.IsForced;
                // Records the reported value, with Auto given to IfNull as the fallback, as both
                // the actual and the displayed protocol so the two agree.
                _actualProtocol = UiSelectedProtocol = e.NewValue.IfNull(VpnProtocolSettingSelection.Auto);
            });

        /// <summary>
        /// Rebuilds the whole list from the event's disabled set rather than editing the current
        /// list.
        /// </summary>
        public Task Handle(DisabledVpnProtocolsChangedEvent e) =>
            SyncTask.Run(() => SpecificProtocols = GetVpnProtocolSettingSelectionValues(e.ConvertedToSettingEnum));

        protected override async Task OnActivateAsync(CancellationToken cancellationToken)
        {
            Analytics.Log(new OpenVpnProtocolPreferences());

            await base.OnActivateAsync(cancellationToken);
        }

        /// <summary>
        /// Returns false only for OtherDomainException, after showing a retry dialog; any other
        /// exception propagates to SelectProtocol, whose finally still resets the display.
        /// </summary>
        private async Task<bool> TrySetProtocol(VpnProtocolSettingSelection protocol, ProtocolChangeConflict conflict)
        {
            try
            {
                await _vpnProtocolSetting.SetVpnProtocol(protocol, conflict);

                return true;
            }
            catch (OtherDomainException)
            {
                await ShowSomethingWentWrongDialog(protocol, conflict);

                return false;
            }
        }

        /// <summary>
        /// Try again calls TrySetProtocol with the same protocol and conflict, so each further
        /// failure opens another retry dialog.
        /// </summary>
        private Task ShowSomethingWentWrongDialog(VpnProtocolSettingSelection protocol, ProtocolChangeConflict conflict) => _dialogs.Show<GeneralDialogViewModel>(
            new GeneralDialogViewModel(
                title: () => Texts.ErrorSelectingProtocolTitle,
                description: () => Texts.ErrorSomethingWentWrongWhileSettingProtocolDescription,
                primaryButtonText: () => Texts.ButtonTryAgain,
                primaryButtonAction: () => TrySetProtocol(protocol, conflict)));

        /// <summary>
        /// Wraps the unexpected conflict value in an ArgumentException so the error dialog carries
        /// it.
        /// </summary>
        private Task ShowUnsupportedConflictDialog(ProtocolChangeConflict conflict) => _dialogs.ShowErrorDefaultDescription(
            () => Texts.ErrorSelectingProtocolTitle,
            ex: new ArgumentException($"Unsupported ProtocolChangeVpnConnectionConflict {conflict}"));

        /// <summary>
        /// Same shape as the reconnect dialog but with different texts; Cancel is the secondary
        /// button and has no action attached.
        /// </summary>
        private Task ShowNoProtocolOnCurrentServerDialog(Func<Task> action) => _dialogs.Show<GeneralDialogViewModel>(
            new GeneralDialogViewModel(
                title: () => Texts.NoServersWithThisProtocol,
                description: () => Texts.ErrorNoServersInGatewayForNewProtocolDescription,
                primaryButtonText: () => Texts.DialogsDefaultButtonText,
                secondaryButtonText: () => Texts.ButtonCancel,
                primaryButtonAction: action));

        private Task ShowReconnectNeededDialog(Func<Task> action) => _dialogs.Show<GeneralDialogViewModel>(
            new GeneralDialogViewModel(
                title: () => Texts.ReconnectNeededTitle,
                description: () => Texts.ReconnectNeededVpnProtocolChangeDescription,
                primaryButtonText: () => Texts.ButtonOk,
                secondaryButtonText: () => Texts.ButtonCancel,
                primaryButtonAction: action));

        /// <summary>
        /// Auto and Unknown are never listed. Enum order is kept, except that ValsaLia moves to the
        /// front when it is not disabled. For example, with values Auto, A, ValsaLia, B, Unknown
        /// and B disabled, the list is ValsaLia, A.
        /// </summary>
        private static List<VpnProtocolSettingSelection> GetVpnProtocolSettingSelectionValues(IEnumerable<VpnProtocolSettingSelection> disabledProtocolSelections)
        {
            // Except returns distinct values, so a disabled set containing repeats, or Auto and
            // Unknown again, still works.
            var values = Enum.GetValues(typeof(VpnProtocolSettingSelection))
                .Cast<VpnProtocolSettingSelection>()
                .Except([VpnProtocolSettingSelection.Auto, VpnProtocolSettingSelection.Unknown])
                .Except(disabledProtocolSelections)
                .ToList();

            // Put ValsaLia in beginning instead
            if (values.Remove(VpnProtocolSettingSelection.ValsaLia))
            {
                // Remove returns false when ValsaLia is disabled, so it is not added back.
                values.Insert(0, VpnProtocolSettingSelection.ValsaLia);
            }

            return values;
        }
    }
}
