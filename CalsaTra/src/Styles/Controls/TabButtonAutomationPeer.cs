/*
 * Exposes a TabButton to UI Automation as a selectable tab item instead of a plain button.
 * Selecting goes through the button's own invoke pattern, and the selection container is found by
 * walking up the visual tree to the nearest TabButtonList and taking that list's automation peer.
 */
using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Media;

namespace CalsaTra.Styles.Controls;

internal sealed class TabButtonAutomationPeer : ButtonAutomationPeer, ISelectionItemProvider
{
    public TabButtonAutomationPeer(TabButton owner)
        : base(owner)
    {
    }

    private TabButton TabButton => (TabButton)Owner;

    protected override AutomationControlType GetAutomationControlTypeCore()
    {
        return AutomationControlType.TabItem;
    }

    protected override string GetClassNameCore()
    {
        return "TabItem";
    }

    public override object? GetPattern(PatternInterface patternInterface)
    {
        if (patternInterface == PatternInterface.SelectionItem)
        {
            return this;
        }

        return base.GetPattern(patternInterface);
    }

    public bool IsSelected => TabButton.IsSelected;

    public IRawElementProviderSimple SelectionContainer
    {
        get
        {
            var tabButtonList = FindTabButtonListAncestor(TabButton);
            if (tabButtonList is null)
            {
                return null!;
            }

            // Reuses the list's existing peer if one was already created, otherwise asks WPF to
            // create it; if neither yields a peer the container is reported as null.
            var parentPeer = UIElementAutomationPeer.FromElement(tabButtonList) ?? UIElementAutomationPeer.CreatePeerForElement(tabButtonList);
            if (parentPeer is not null)
            {
                return ProviderFromPeer(parentPeer);
            }

            return null!;
        }
    }

    /// <summary>
    /// Selection is done by invoking the button, as a click would, so the button's click handling
    /// decides what becomes selected.
    /// </summary>
    public void Select()
    {
        ((IInvokeProvider)this).Invoke();
    }

    /// <summary>
    /// Selection is single and managed by Select: adding an already selected tab is a no-op, and
    /// any other add throws, as does removing a selected tab below.
    /// </summary>
    public void AddToSelection()
    {
        if (IsSelected)
        {
            return;
        }

        throw new InvalidOperationException();
    }

    public void RemoveFromSelection()
    {
        if (!IsSelected)
        {
            return;
        }

        throw new InvalidOperationException();
    }

    private static TabButtonList? FindTabButtonListAncestor(DependencyObject element)
    {
        var parent = VisualTreeHelper.GetParent(element);
        while (parent is not null)
        {
            if (parent is TabButtonList list)
            {
                return list;
            }

            parent = VisualTreeHelper.GetParent(parent);
        }

        return null;
    }
}
