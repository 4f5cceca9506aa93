/*
 * A Button with an IsSelected property that supplies TabButtonAutomationPeer as its automation
 * peer. Whenever IsSelected changes, it reports the change to UI automation, and it also raises an
 * element-selected event when the new value is true.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace CalsaTra.Styles.Controls
{
    public class TabButton : Button
    {
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(nameof(IsSelected), typeof(bool), typeof(TabButton), new PropertyMetadata(false, OnIsSelectedChanged));

        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new TabButtonAutomationPeer(this);
        }

        private static void OnIsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // FromElement returns only a peer that already exists, so no events are raised until
            // an automation client has created a peer for the button.
            if (!(UIElementAutomationPeer.FromElement(d as TabButton) is TabButtonAutomationPeer peer))
                return;

            peer.RaisePropertyChangedEvent(SelectionItemPatternIdentifiers.IsSelectedProperty, e.OldValue, e.NewValue);

            if ((bool)e.NewValue)
                peer.RaiseAutomationEvent(AutomationEvents.SelectionItemPatternOnElementSelected);
        }
    }
}
