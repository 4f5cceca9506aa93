/*
 * Turns the bracketed part of its text into a clickable hyperlink and re-raises each link click as
 * the bubbling HyperlinkClick routed event on the text block itself. Changing IsActionLink or
 * LinkTabIndex rebuilds the inlines so a fresh link picks up the new value, and the link is
 * enabled only while the text block is visible.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Documents;
using System.Windows.Input;

namespace CalsaTra.Styles.Controls;

public class TextBlockWithHyperLink : TextBlockWithSplitBase
{
    public static readonly RoutedEvent HyperlinkClickEvent = EventManager.RegisterRoutedEvent(nameof(HyperlinkClick), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TextBlockWithHyperLink));

    public static readonly DependencyProperty IsActionLinkProperty = DependencyProperty.Register(nameof(IsActionLink), typeof(bool), typeof(TextBlockWithHyperLink), new PropertyMetadata(false, OnIsActionLinkChanged));

    /// <summary>
    /// The default of int.MaxValue matches WPF's default tab index, so the link keeps its usual
    /// place in tab order unless a value is set.
    /// </summary>
    public static readonly DependencyProperty LinkTabIndexProperty = DependencyProperty.Register(nameof(LinkTabIndex), typeof(int), typeof(TextBlockWithHyperLink), new PropertyMetadata(int.MaxValue, OnLinkTabIndexChanged));

    private ContextHyperlink? _link;

    public TextBlockWithHyperLink()
    {
        IsVisibleChanged += (_, _) => SyncLinkEnabled();
    }

    public event RoutedEventHandler HyperlinkClick
    {
        add => AddHandler(HyperlinkClickEvent, value);
        remove => RemoveHandler(HyperlinkClickEvent, value);
    }

    public bool IsActionLink
    {
        get => (bool)GetValue(IsActionLinkProperty);
        set => SetValue(IsActionLinkProperty, value);
    }

    private static void OnIsActionLinkChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var textBlock = (TextBlockWithHyperLink)d;
        textBlock.RebuildInlines();
    }

    public int LinkTabIndex
    {
        get => (int)GetValue(LinkTabIndexProperty);
        set => SetValue(LinkTabIndexProperty, value);
    }

    private static void OnLinkTabIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var textBlock = (TextBlockWithHyperLink)d;
        textBlock.RebuildInlines();
    }

    protected override Inline CreateSeparatedInline(string text, string fullText)
    {
        var run = new Run(text);

        // The help text is the whole text with the brackets removed, so for "Click [here] to
        // retry" assistive tools get the full sentence rather than just "here".
        var link = new ContextHyperlink(run)
        {
            ContextHelpText = fullText,
            IsActionLink = IsActionLink,
        };
        if (IsActionLink)
        {
            link.SetResourceReference(TextElement.ForegroundProperty, "TextCommandHyperlinkBrush");
        }

        KeyboardNavigation.SetTabIndex(link, LinkTabIndex);

        link.Click += (_, _) => RaiseEvent(new RoutedEventArgs(HyperlinkClickEvent));

        // Only the most recently built link is kept; it is the one SyncLinkEnabled updates when
        // visibility changes later.
        _link = link;
        SyncLinkEnabled();

        return link;
    }

    private void SyncLinkEnabled()
    {
        if (_link is not null)
        {
            _link.IsEnabled = IsVisible;
        }
    }
}
