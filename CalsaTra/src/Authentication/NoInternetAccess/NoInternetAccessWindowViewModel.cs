/*
 * Window shown when there is no internet access, registered as the single active window of type
 * NoInternetAccess. LogIn starts the always-on VPN temporary-off service and then asks for the
 * login screen. A user close becomes a confirmation dialog whose Yes button shuts the application
 * down, while ForceClose lets other code close the window without that prompt.
 */
using System.Dynamic;
using System.Threading;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Dialogs;
using CalsaTra.Domain.Analytics;
using CalsaTra.Domain2.AlwaysOnVpn;
using CalsaTra.Domain2.Shutdown;
using CalsaTra.General.Screens;
using CalsaTra.Resources;
using CalsaTra.Shell;
using static DalnoTro.Utils.SyncTask;

namespace CalsaTra.Authentication.NoInternetAccess
{
    public class NoInternetAccessWindowViewModel : B2BScreen, IOnlyOneActiveWindow
    {
        private readonly IAlwaysOnVpnTemporaryOff _alwaysOnVpnTemporaryOff;
        private readonly IDialogs _dialogs;
        private readonly IShutdown _shutdown;

        /// <summary>
        /// True only during ForceClose; it makes CanCloseAsync approve the close without asking.
        /// </summary>
        private bool _isForceClosing;

        public NoInternetAccessWindowViewModel(
            IAlwaysOnVpnTemporaryOff alwaysOnVpnTemporaryOff,
            IDialogs dialogs,
            IShutdown shutdown,
            IEvents events,
            ILog log,
            IAnalytics analytics) : base(events, log, analytics)
        {
            _alwaysOnVpnTemporaryOff = alwaysOnVpnTemporaryOff;
            _dialogs = dialogs;
            _shutdown = shutdown;
        }

        public OnlyOneActiveWindowType Type => OnlyOneActiveWindowType.NoInternetAccess;

        public async Task LogIn()
        {
            // Awaited first, so the login screen is requested only after Start completes.
            await _alwaysOnVpnTemporaryOff.Start();
            await Events.Publish(new GoToLoginCmd());
        }

        public async Task ForceClose()
        {
            // Does nothing when the screen is not active.
            if (!IsActive)
            {
                return;
            }

            _isForceClosing = true;
            await TryCloseAsync();
            _isForceClosing = false;
        }

        public override async Task<bool> CanCloseAsync(CancellationToken cancellationToken = new CancellationToken())
        {
            if (_isForceClosing)
            {
                return true;
            }

            Log?.Info("User: Close window");
            if (!await base.CanCloseAsync(cancellationToken))
            {
                return false;
            }
            
            await _dialogs.Show<GeneralDialogViewModel>(
                new GeneralDialogViewModel(
                    () => Texts.ConfirmCloseApp,
                    description: () => Texts.ConfirmCloseAppDescription,
                    primaryButtonText: () => Texts.ButtonYes,
                    secondaryButtonText: () => Texts.ButtonCancel,
                    primaryButtonAction: () => Run(() => _shutdown.Shutdown("NoInternetAccess window close"))
                )
            );

            // Always refuses this close; the window ends only through the shutdown started by the
            // dialog's Yes button or through ForceClose.
            return false;
        }

        public Task<ExpandoObject> GetInitialWindowSettings()
        {
            // There are no stored settings, so the task's result is null.
            return Task.FromResult<ExpandoObject>(null);
        }
    }
}
