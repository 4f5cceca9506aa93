/*
 * Keeps exactly one top-level window open at a time. Each navigation command or event maps to a
 * window type, and the switch happens under an async lock. The app-version supportability level
 * overrides the requested window: before the level is known only Loading is shown, and while it is
 * critical only the critical window is shown. The last non-critical request is remembered so it
 * can be restored when the level stops being critical.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain2.AppVersioning;
using CalsaTra.Domain2.LoginFlow;
using CalsaTra.Domain2.User;
using CalsaTra.General.Screens;

namespace CalsaTra.Shell
{
    public class Shell :
        IVipListen,
        IListen<OnboardingRequestedBaseEvent>,
        IListen<UserLoggedInEvent>,
        IListen<GoToMainCmd>,
        IListen<GoToSettingsCmd>,
        IListen<GoToLoginCmd>,
        IListen<GoToNoInternetCmd>,
        IListen<AppSupportabilityInfoChangedEvent>,
        IListen<GoToLoadingCmd>
    {
        private readonly IWindowManager _windowManager;
        /// <summary>
        /// Each window type must match exactly one of these instances, because Single throws on
        /// zero or several matches.
        /// </summary>
        private readonly IEnumerable<IOnlyOneActiveWindow> _possibleActiveWindows;

        public Shell(IWindowManager windowManager, IEnumerable<IOnlyOneActiveWindow> possibleActiveWindows)
        {
            _windowManager = windowManager;
            _possibleActiveWindows = possibleActiveWindows;
        }

        public Task Handle(OnboardingRequestedBaseEvent a)
        {
            return KeepOnlyOneWindowOpened(OnlyOneActiveWindowType.Main);
        }

        public Task Handle(UserLoggedInEvent a)
        {
            return KeepOnlyOneWindowOpened(OnlyOneActiveWindowType.Main);
        }

        public Task Handle(GoToSettingsCmd a)
        {
            return KeepOnlyOneWindowOpened(OnlyOneActiveWindowType.Settings);
        }

        public Task Handle(GoToMainCmd a)
        {
            return KeepOnlyOneWindowOpened(OnlyOneActiveWindowType.Main);
        }

        public Task Handle(GoToLoginCmd a)
        {
            return KeepOnlyOneWindowOpened(OnlyOneActiveWindowType.Login);
        }

        public Task Handle(GoToLoadingCmd e)
        {
            return KeepOnlyOneWindowOpened(OnlyOneActiveWindowType.Loading);
        }

        public Task Handle(GoToNoInternetCmd a)
        {
            return KeepOnlyOneWindowOpened(OnlyOneActiveWindowType.NoInternetAccess);
        }

        public async Task Handle(AppSupportabilityInfoChangedEvent e)
        {
            // Null until the first supportability event, which is what keeps the Shell on the
            // Loading window.
            var lastAppCriticalSetting = _isAppCritical;
            _isAppCritical = e.Level == SupportabilityLevel.Critical;

            // An unchanged critical state leaves the current window alone.
            if (lastAppCriticalSetting == _isAppCritical)
            {
                return;
            }

            // Leaving critical state restores the last requested non-critical window. If none was
            // ever requested, nothing is opened.
            var shouldBeOpened = _isAppCritical.Value ? OnlyOneActiveWindowType.AppVersionCritical : _lastNotAppCriticalWindow;
            if (shouldBeOpened is not null)
            {
                await KeepOnlyOneWindowOpened(shouldBeOpened.Value);
            }
        }

        /// <summary>
        /// Serializes window switches so that overlapping events cannot interleave close and show
        /// steps.
        /// </summary>
        private readonly AsyncLock _asyncLock = new();
        private IOnlyOneActiveWindow? _lastWindow;
        private OnlyOneActiveWindowType? _lastNotAppCriticalWindow;
        private bool? _isAppCritical;

        private async Task KeepOnlyOneWindowOpened(OnlyOneActiveWindowType type)
        {
            // The lock is held across every await below, so one switch finishes fully before the
            // next starts.
            using (await _asyncLock.LockAsync())
            {
                type = AdjustForAppVersioning(type);

                IOnlyOneActiveWindow windowToOpen = _possibleActiveWindows.Single(w => w.Type == type);
                // Requesting the window that is already open does nothing.
                if (ReferenceEquals(windowToOpen, _lastWindow))
                {
                    return;
                }

                // Every window except the current one is closed, the new window is shown, and only
                // then is the previous one closed. The old window therefore stays up until its
                // replacement is shown.
                await CloseTheRest(_lastWindow);
                await _windowManager.ShowWindowAsync(windowToOpen, null, await windowToOpen.GetInitialWindowSettings());

                if (_lastWindow != null)
                {
                    await _lastWindow.ForceClose();
                }

                _lastWindow = windowToOpen;
            }
        }

        private OnlyOneActiveWindowType AdjustForAppVersioning(OnlyOneActiveWindowType type)
        {
            // Loading and the critical window are not recorded as the requested window, so they
            // are never restored later.
            if (type != OnlyOneActiveWindowType.AppVersionCritical && type != OnlyOneActiveWindowType.Loading)
            {
                _lastNotAppCriticalWindow = type;
            }

            // For example, a GoToMainCmd before any supportability event records Main but opens
            // Loading. A later non-critical event then opens Main.
            return _isAppCritical switch
            {
                null => OnlyOneActiveWindowType.Loading,
                false => _lastNotAppCriticalWindow ?? OnlyOneActiveWindowType.Loading,
                true => OnlyOneActiveWindowType.AppVersionCritical,
            };
        }

        /// <summary>
        /// With a null argument, every window is force-closed.
        /// </summary>
        private async Task CloseTheRest(IOnlyOneActiveWindow? remainingWindow = null)
        {
            foreach (var possibleActiveWindow in _possibleActiveWindows)
            {
                if (!ReferenceEquals(possibleActiveWindow, remainingWindow))
                {
                    await possibleActiveWindow.ForceClose();
                }
            }
        }
    }
}
