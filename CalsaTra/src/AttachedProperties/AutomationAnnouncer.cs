/*
 * Sends element text to UI Automation clients as notifications. Setting AutoAnnounce to true makes
 * an element announce when it loads, becomes visible, its window first renders or is reactivated,
 * or its AutomationProperties.Name or AnnounceText changes. Announce sends a given text on demand.
 * Every request passes through one DispatcherTimer per element, kept in a private attached
 * property with the other per-element state, so requests less than 500 ms apart collapse into the
 * last one. When the timer fires, the text is picked and compared with the last announced text. It
 * is then raised as a notification, and if that call throws a LiveRegionChanged event is raised
 * instead.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Threading;
using CalsaTra.General.Helpers;

namespace CalsaTra.AttachedProperties
{
    /// <summary>
    /// Accessibility Attached Properties[AutomationAnnouncer]
    /// </summary>
    public static class AutomationAnnouncer
    {
        /// <summary>
        /// Debounce window: each new request within this time restarts the wait and replaces the
        /// pending action.
        /// </summary>
        private const int AppearAnnounceDelayMs = 500;

        public static readonly DependencyProperty AutoAnnounceProperty =
            DependencyProperty.RegisterAttached("AutoAnnounce", typeof(bool), typeof(AutomationAnnouncer),
                new PropertyMetadata(false, OnAutoAnnounceChanged));

        /// <summary>
        /// Optional text that takes priority over the element's Name. Changing it to a non-empty
        /// value schedules an announcement, but only while AutoAnnounce is true and the element is
        /// visible.
        /// </summary>
        public static readonly DependencyProperty AnnounceTextProperty =
            DependencyProperty.RegisterAttached("AnnounceText", typeof(string), typeof(AutomationAnnouncer),
                new PropertyMetadata(null, OnAnnounceTextChanged));

        /// <summary>
        /// Text most recently raised for the element, used to skip repeats. It is reset on hide,
        /// unload, window deactivation and window close, so the same text can be announced again
        /// after those events.
        /// </summary>
        private static readonly DependencyProperty LastAnnouncedTextProperty =
            DependencyProperty.RegisterAttached("LastAnnouncedText", typeof(string), typeof(AutomationAnnouncer));

        /// <summary>
        /// Window whose events StartWatch hooked. It survives Unloaded, so reloading in the same
        /// window doesn't hook it a second time.
        /// </summary>
        private static readonly DependencyProperty ElementWindowProperty =
            DependencyProperty.RegisterAttached("ElementWindow", typeof(Window), typeof(AutomationAnnouncer));

        /// <summary>
        /// Timer created on first use by RunWithTimerDelay. Its Tag holds the single pending
        /// action.
        /// </summary>
        private static readonly DependencyProperty AnnounceTimerProperty =
            DependencyProperty.RegisterAttached("AnnounceTimer", typeof(DispatcherTimer), typeof(AutomationAnnouncer));

        public static void SetAutoAnnounce(DependencyObject d, bool value) => d.SetValue(AutoAnnounceProperty, value);
        public static bool GetAutoAnnounce(DependencyObject d) => (bool)d.GetValue(AutoAnnounceProperty);

        public static void SetAnnounceText(DependencyObject d, string value) => d.SetValue(AnnounceTextProperty, value);
        public static string GetAnnounceText(DependencyObject d) => (string)d.GetValue(AnnounceTextProperty);

        private static string GetLastAnnouncedText(DependencyObject d) => (string)d.GetValue(LastAnnouncedTextProperty);
        private static void SetLastAnnouncedText(DependencyObject d, string value) => d.SetValue(LastAnnouncedTextProperty, value);

        private static Window GetElementWindow(DependencyObject d) => (Window)d.GetValue(ElementWindowProperty);
        private static void SetElementWindow(DependencyObject d, Window value) => d.SetValue(ElementWindowProperty, value);

        private static DispatcherTimer GetAnnounceTimer(DependencyObject d) => (DispatcherTimer)d.GetValue(AnnounceTimerProperty);
        private static void SetAnnounceTimer(DependencyObject d, DispatcherTimer value) => d.SetValue(AnnounceTimerProperty, value);

        /// <summary>
        /// Raises the given text after the same delay, without the AutoAnnounce, visibility and
        /// repeat checks, and without updating LastAnnouncedText. Because it shares the element's
        /// timer, it replaces a pending automatic announcement, and an automatic request made
        /// within the delay replaces it.
        /// </summary>
        public static void Announce(UIElement el, string text)
        {
            if (el == null || string.IsNullOrEmpty(text)) { return; }
            if (!AutomationInteropProvider.ClientsAreListening) { return; }

            RunWithTimerDelay(el, () => RaiseNotification(el, text));
        }

        private static void ScheduleDeferredAnnounce(UIElement el)
        {
            // The same checks run again when the timer fires, since visibility or the flag may
            // change during the delay.
            if (!GetAutoAnnounce(el) || !el.IsVisible) { return; }
            if (!AutomationInteropProvider.ClientsAreListening) { return; }

            RunWithTimerDelay(el, () => AnnounceIfEligible(el));
        }

        private static void CancelDeferredAnnounce(UIElement el)
        {
            DispatcherTimer existingTimer = GetAnnounceTimer(el);
            if (existingTimer == null) { return; }

            // Stops the wait and drops the pending action. The timer stays attached to the element
            // for reuse.
            existingTimer.Stop();
            existingTimer.Tag = null;
        }

        private static void RunWithTimerDelay(UIElement el, Action action)
        {
            DispatcherTimer announceTimer = GetAnnounceTimer(el);
            if (announceTimer == null)
            {
                // Background priority lets ticks run behind input, layout and rendering work.
                announceTimer = new DispatcherTimer(DispatcherPriority.Background, el.Dispatcher)
                {
                    Interval = TimeSpan.FromMilliseconds(AppearAnnounceDelayMs)
                };
                announceTimer.Tick += OnAnnounceTimerTick;
                SetAnnounceTimer(el, announceTimer);
            }

            announceTimer.Tag = action;
            // Stop followed by Start restarts the interval. Example: requests at 0 ms and 300 ms
            // give one run of the second action at about 800 ms.
            announceTimer.Stop();

            announceTimer.Start();
        }

        private static void OnAnnounceTimerTick(object sender, EventArgs e)
        {
            DispatcherTimer timer = (DispatcherTimer)sender;
            // DispatcherTimer repeats until stopped, so it is stopped here to fire once per
            // request.
            timer.Stop();

            Action action = timer.Tag as Action;
            // Cleared before invoking, so a request made during the action keeps the Tag it sets.
            timer.Tag = null;
            action?.Invoke();
        }

        private static void OnAutoAnnounceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = d as UIElement;
            if (element == null) { return; }

            // All handlers are removed before any are added, so setting true repeatedly leaves
            // exactly one subscription of each.
            element.IsVisibleChanged -= OnIsVisibleChanged;
            if (d is FrameworkElement current)
            {
                current.Loaded -= OnLoaded;
                current.Unloaded -= OnUnloaded;
            }

            if ((bool)e.NewValue)
            {
                element.IsVisibleChanged += OnIsVisibleChanged;
                if (d is FrameworkElement fe)
                {
                    fe.Loaded += OnLoaded;
                    fe.Unloaded += OnUnloaded;

                    // Loaded has already fired for an element that is already loaded, so the watch
                    // is started here instead.
                    if (fe.IsLoaded)
                    {
                        StartWatch(element);
                    }
                }
            }
            else
            {
                // Turning the feature off cancels pending work, stops watching Name and drops the
                // stored text and window.
                CancelDeferredAnnounce(element);
                SetNameWatch(element, false);
                SetLastAnnouncedText(element, null);
                SetElementWindow(element, null);
            }
        }

        private static void StartWatch(UIElement el)
        {
            // The Name watch is renewed on every load, because Unloaded removes it.
            SetNameWatch(el, true);

            Window window = Window.GetWindow(el);
            // Returning when this window is already stored keeps one set of window handlers per
            // element and window.
            if (window == null || window == GetElementWindow(el)) { return; }

            SetElementWindow(el, window);

            // Captured per hook. Activated re-announces only after a deactivation, so the first
            // activation leaves the initial announcement to Loaded and ContentRendered.
            bool wasDeactivated = false;

            EventHandler onDeactivated = (_, __) =>
            {
                wasDeactivated = true;
                // Forgetting the last text lets the same text be announced again when the window
                // is reactivated.
                SetLastAnnouncedText(el, null);
            };

            EventHandler onActivated = (_, __) =>
            {
                if (!wasDeactivated) { return; }

                wasDeactivated = false;
                ScheduleDeferredAnnounce(el);
            };

            EventHandler onContentRendered = null;
            onContentRendered = (_, __) =>
            {
                // Unsubscribes itself, so only the window's first render triggers an announcement.
                window.ContentRendered -= onContentRendered;
                ScheduleDeferredAnnounce(el);
            };

            EventHandler onClosed = null;
            onClosed = (_, __) =>
            {
                // Removes every handler this call attached and clears the element's state,
                // including ElementWindow, so a different window can be hooked later.
                window.Closed -= onClosed;
                window.Activated -= onActivated;
                window.Deactivated -= onDeactivated;
                window.ContentRendered -= onContentRendered;
                CancelDeferredAnnounce(el);
                SetElementWindow(el, null);
                SetNameWatch(el, false);
                SetLastAnnouncedText(el, null);
            };

            window.Activated += onActivated;
            window.Deactivated += onDeactivated;
            window.ContentRendered += onContentRendered;
            window.Closed += onClosed;
        }

        private static void SetNameWatch(UIElement el, bool enabled)
        {
            // Descriptor for Name on the element's concrete type. If it is null, no change hook is
            // possible and nothing is done.
            DependencyPropertyDescriptor descriptor =
                DependencyPropertyDescriptor.FromProperty(AutomationProperties.NameProperty, el.GetType());
            if (descriptor == null) { return; }

            // Removing first keeps at most one OnNameChanged handler. When disabled, none is left.
            descriptor.RemoveValueChanged(el, OnNameChanged);
            if (enabled) { descriptor.AddValueChanged(el, OnNameChanged); }
        }

        private static void OnNameChanged(object sender, EventArgs e)
        {
            if (sender is UIElement el)
            {
                ScheduleDeferredAnnounce(el);
            }
        }

        private static void OnAnnounceTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = d as UIElement;
            if (element == null) { return; }
            // Clearing AnnounceText schedules nothing; the next announcement falls back to Name.
            if (string.IsNullOrEmpty(e.NewValue as string)) { return; }
            ScheduleDeferredAnnounce(element);
        }

        private static void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (sender is not UIElement element) { return; }

            StartWatch(element);
            // This request and the one from ContentRendered can both fire; the shared timer
            // collapses them into one announcement.
            ScheduleDeferredAnnounce(element);
        }

        private static void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (sender is not UIElement element) { return; }

            CancelDeferredAnnounce(element);
            SetNameWatch(element, false);
            // ElementWindow is kept, so the window handlers stay attached and StartWatch skips
            // hooking again when the element reloads in the same window.
            SetLastAnnouncedText(element, null);
        }

        private static void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is not UIElement element) { return; }

            if ((bool)e.NewValue)
            {
                ScheduleDeferredAnnounce(element);
            }
            else
            {
                // Hiding doesn't cancel a pending request; the visibility checks on tick and in
                // TryAnnounce stop it. Clearing the text lets reappearance announce the same text
                // again.
                SetLastAnnouncedText(element, null);
            }
        }

        private static void AnnounceIfEligible(UIElement el)
        {
            if (!GetAutoAnnounce(el) || !el.IsVisible) { return; }
            if (!AutomationInteropProvider.ClientsAreListening) { return; }

            // Posted at Loaded priority, below DataBind and Render, so binding updates already
            // queued for Name or AnnounceText run first.
            el.Dispatcher.BeginInvoke(
                (Action)(() => TryAnnounce(el)),
                DispatcherPriority.Loaded);
        }

        private static void TryAnnounce(UIElement el)
        {
            // Re-check visibility: anything between scheduling and this dispatcher tick may have hidden the element.
            if (!el.IsVisible) { return; }

            // Reuses the element's existing peer or creates one. An element without a peer is
            // skipped.
            AutomationPeer peer = UIElementAutomationPeer.FromElement(el)
                ?? UIElementAutomationPeer.CreatePeerForElement(el);
            if (peer == null) { return; }

            // Text is chosen in this order: AnnounceText, then AutomationProperties.Name, then the
            // peer's computed name. Example: with AnnounceText null and Name "Signing in", the
            // element announces "Signing in".
            string textToAnnounce = GetAnnounceText(el);
            if (string.IsNullOrEmpty(textToAnnounce))
            {
                textToAnnounce = AutomationProperties.GetName(el);
            }
            if (string.IsNullOrEmpty(textToAnnounce))
            {
                textToAnnounce = peer.GetName();
            }

            // Text equal to the last raised text is skipped until hide, unload, deactivation or
            // close resets it.
            if (string.IsNullOrEmpty(textToAnnounce) || textToAnnounce == GetLastAnnouncedText(el)) { return; }

            // Recorded before raising, so if the raise returns early for lack of a provider, the
            // same text is still blocked next time.
            SetLastAnnouncedText(el, textToAnnounce);
            RaiseNotification(el, textToAnnounce, peer);
        }

        private static void RaiseNotification(UIElement el, string text, AutomationPeer peer = null)
        {
            // peer is only non-null when TryAnnounce already resolved one,
            // in which case we can skip the lookup.
            if (peer == null)
            {
                peer = UIElementAutomationPeer.FromElement(el)
                    ?? UIElementAutomationPeer.CreatePeerForElement(el);
            }
            if (peer == null) { return; }

            // ProviderFromPeer is protected on AutomationPeer; the concrete peer
            // type (UIElementAutomationPeer) doesn't currently expose it as public,
            // so this exists solely to make that protected member reachable.
            IRawElementProviderSimple provider = new ProviderFromPeerHelper(el).GetProvider(peer);
            if (provider == null) { return; }

            try
            {
                // Uses the ActionCompleted kind, takes the processing from the element's
                // LiveSetting, and passes a new GUID string as the activity id on every call.
                UIAutomationNativeMethods.UiaRaiseNotificationEvent(
                    provider,
                    UIAutomationNativeMethods.NotificationKind.NotificationKind_ActionCompleted,
                    GetProcessing(el),
                    text,
                    Guid.NewGuid().ToString());
            }
            catch (Exception)
            {
                // Any exception from the native call falls back to a LiveRegionChanged event on
                // the same peer, which passes no text argument.
                peer.RaiseAutomationEvent(AutomationEvents.LiveRegionChanged);
            }
        }

        private static UIAutomationNativeMethods.NotificationProcessing GetProcessing(UIElement el)
        {
            // Polite maps to All. Assertive and every other value, including the default Off, map
            // to ImportantAll.
            return AutomationProperties.GetLiveSetting(el) switch
            {
                AutomationLiveSetting.Polite => UIAutomationNativeMethods.NotificationProcessing.NotificationProcessing_All,
                AutomationLiveSetting.Assertive => UIAutomationNativeMethods.NotificationProcessing.NotificationProcessing_ImportantAll,
                _ => UIAutomationNativeMethods.NotificationProcessing.NotificationProcessing_ImportantAll,
            };
        }

        // Thin wrapper so UIAutomation can resolve a provider for our own AutomationPeer.
        private sealed class ProviderFromPeerHelper : UIElementAutomationPeer
        {
            public ProviderFromPeerHelper(UIElement owner) : base(owner) { }
            /// <summary>
            /// The owner only satisfies the base constructor; the provider is obtained for the peer
            /// passed in.
            /// </summary>
            public new IRawElementProviderSimple GetProvider(AutomationPeer peer) =>
                base.ProviderFromPeer(peer);
        }
    }
}
