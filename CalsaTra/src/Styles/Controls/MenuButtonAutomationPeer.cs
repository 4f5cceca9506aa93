using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;

namespace CalsaTra.Styles.Controls;

internal sealed class MenuButtonAutomationPeer : ButtonAutomationPeer, IExpandCollapseProvider
{
    public MenuButtonAutomationPeer(Button owner)
        : base(owner)
    {
    }

    /// <summary>
    /// Returns the peer itself for ExpandCollapse, so automation clients reach Expand, Collapse and
    /// the state here; other patterns fall back to the button peer.
    /// </summary>
    public override object? GetPattern(PatternInterface patternInterface)
    {
        return patternInterface == PatternInterface.ExpandCollapse
            ? this
            : base.GetPattern(patternInterface);
    }

    public ExpandCollapseState ExpandCollapseState =>
        Menu?.IsOpen == true
            ? ExpandCollapseState.Expanded
            : ExpandCollapseState.Collapsed;

    public void Expand()
    {
        ContextMenu menu = RequireMenu();
        // Setting PlacementTarget before opening anchors the menu to the button.
        menu.PlacementTarget = Owner;
        menu.IsOpen = true;
    }

    public void Collapse() =>
        RequireMenu().IsOpen = false;

    internal void RaiseStateChanged()
    {
        ExpandCollapseState state = ExpandCollapseState;
        // The old value is taken as the opposite of the current one, so call this only after
        // IsOpen has actually changed; an open menu reports Collapsed to Expanded.
        var old = state == ExpandCollapseState.Expanded
            ? ExpandCollapseState.Collapsed
            : ExpandCollapseState.Expanded;
        RaisePropertyChangedEvent(
            ExpandCollapsePatternIdentifiers.ExpandCollapseStateProperty,
            old,
            state);
    }

    private ContextMenu RequireMenu()
    {
        // A disabled button throws before the missing-menu check.
        if (!IsEnabled())
        {
            throw new ElementNotEnabledException();
        }

        return Menu ?? throw new InvalidOperationException("MenuButton has no ContextMenu.");
    }

    /// <summary>
    /// Null when the button has no ContextMenu, which the state getter reports as Collapsed.
    /// </summary>
    private ContextMenu? Menu => ((Button)Owner).ContextMenu;
}
