/*
 * An items control whose automation peer presents it as a tab control with the selection pattern,
 * allowing one selection and requiring one. The list holds no selection state; each GetSelection
 * call searches the visual tree under the list for TabButton elements whose IsSelected is true and
 * returns their automation providers.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Media;

namespace CalsaTra.Styles.Controls;

public class TabButtonList : ItemsControl
{
    protected override AutomationPeer OnCreateAutomationPeer()
    {
        return new TabButtonListAutomationPeer(this);
    }

    private sealed class TabButtonListAutomationPeer : FrameworkElementAutomationPeer, ISelectionProvider
    {
        // ReSharper disable once SuggestBaseTypeForParameter
        public TabButtonListAutomationPeer(FrameworkElement owner)
            : base(owner)
        {
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Tab;
        }

        protected override string GetClassNameCore()
        {
            return "TabControl";
        }

        public override object? GetPattern(PatternInterface patternInterface)
        {
            if (patternInterface == PatternInterface.Selection)
            {
                return this;
            }

            return base.GetPattern(patternInterface);
        }

        public bool CanSelectMultiple => false;

        public bool IsSelectionRequired => true;

        public IRawElementProviderSimple[] GetSelection()
        {
            var providers = new List<IRawElementProviderSimple>();
            // The result holds one provider per selected button found, so it is an empty array
            // when no button reports IsSelected.
            foreach (var tabButton in FindTabButtons(Owner).Where(tabButton => tabButton.IsSelected))
            {
                // Reuses a button's existing peer or creates one; a button that yields no peer is
                // left out of the result.
                var tabPeer = UIElementAutomationPeer.FromElement(tabButton) ?? UIElementAutomationPeer.CreatePeerForElement(tabButton);
                if (tabPeer is not null)
                {
                    providers.Add(ProviderFromPeer(tabPeer));
                }
            }

            return providers.ToArray();
        }

        /// <summary>
        /// Depth-first search in child order; once a TabButton is found its subtree is not
        /// searched, so buttons inside another button are not returned.
        /// </summary>
        private static IEnumerable<TabButton> FindTabButtons(DependencyObject parent)
        {
            var childCount = VisualTreeHelper.GetChildrenCount(parent);
            for (var index = 0; index < childCount; index++)
            {
                var child = VisualTreeHelper.GetChild(parent, index);
                if (child is TabButton tabButton)
                {
                    yield return tabButton;
                    continue;
                }

                foreach (var nested in FindTabButtons(child))
                {
                    yield return nested;
                }
            }
        }
    }
}
