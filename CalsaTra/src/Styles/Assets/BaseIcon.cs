/*
 * Base user control for icons that adds a brush property, white by default, and decides how the
 * icon appears to UI Automation. When WPF asks for a peer, the icon gets the normal one only if it
 * has a name, a labelling element or help text; otherwise it gets a peer that hides the icon.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Media;
using System.Windows.Controls;

namespace CalsaTra.Styles.Assets;

public class BaseIcon : UserControl
{
    public static readonly DependencyProperty ForegroundFillProperty = DependencyProperty.Register(
        nameof(ForegroundFill),
        typeof(SolidColorBrush),
        typeof(BaseIcon),
        new PropertyMetadata(new SolidColorBrush(Colors.White)));

    public SolidColorBrush ForegroundFill
    {
        get => (SolidColorBrush)GetValue(ForegroundFillProperty);
        set => SetValue(ForegroundFillProperty, value);
    }

    /// <summary>
    /// Because this peer reports itself as neither a control nor a content element and returns no
    /// children, an unlabelled icon drops out of both automation views.
    /// </summary>
    private sealed class SilentIconAutomationPeer : FrameworkElementAutomationPeer
    {
        public SilentIconAutomationPeer(FrameworkElement owner)
            : base(owner)
        {
        }

        protected override bool IsControlElementCore() => false;

        protected override bool IsContentElementCore() => false;

        protected override List<AutomationPeer> GetChildrenCore() => null;
    }

    /// <summary>
    /// A non-empty Name or HelpText, or any LabeledBy element, is enough to count as meaningful.
    /// </summary>
    private bool HasAccessibleMeaning =>
        !string.IsNullOrEmpty(AutomationProperties.GetName(this)) ||
        AutomationProperties.GetLabeledBy(this) != null ||
        !string.IsNullOrEmpty(AutomationProperties.GetHelpText(this));

    protected override AutomationPeer OnCreateAutomationPeer()
    {
        return HasAccessibleMeaning
            ? base.OnCreateAutomationPeer()
            : new SilentIconAutomationPeer(this);
    }
}
