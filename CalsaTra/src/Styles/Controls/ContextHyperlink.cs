/*
 * A hyperlink whose UI Automation peer reports its own help text and, when marked as an action
 * link, presents itself to assistive tools as a button instead of a link. The nested peer reads
 * both properties from the owner each time it is queried, so values set after the peer exists are
 * picked up on the next query.
 */
using System.Windows.Automation.Peers;
using System.Windows.Documents;

namespace CalsaTra.Styles.Controls;

internal class ContextHyperlink : Hyperlink
{
    public ContextHyperlink(Inline childInline)
        : base(childInline)
    {
    }

    public string? ContextHelpText { get; set; }

    public bool IsActionLink { get; set; }

    protected override AutomationPeer OnCreateAutomationPeer()
    {
        return new ContextHyperlinkAutomationPeer(this);
    }

    private sealed class ContextHyperlinkAutomationPeer : HyperlinkAutomationPeer
    {
        public ContextHyperlinkAutomationPeer(ContextHyperlink owner)
            : base(owner)
        {
        }

        protected override string GetHelpTextCore()
        {
            var owner = (ContextHyperlink)Owner;
            var helpText = owner.ContextHelpText;
            // Null or empty help text falls back to whatever the base hyperlink peer reports.
            if (!string.IsNullOrEmpty(helpText))
            {
                return helpText;
            }

            return base.GetHelpTextCore();
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            if (((ContextHyperlink)Owner).IsActionLink)
            {
                return AutomationControlType.Button;
            }

            return base.GetAutomationControlTypeCore();
        }

        protected override string GetClassNameCore()
        {
            if (((ContextHyperlink)Owner).IsActionLink)
            {
                return "Button";
            }

            return base.GetClassNameCore();
        }
    }
}
