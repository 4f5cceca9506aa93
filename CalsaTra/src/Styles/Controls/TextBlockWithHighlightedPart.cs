/*
 * Renders the bracketed part of its text as a run styled by HighlightedStyle. The style is bound
 * rather than copied, so changing HighlightedStyle later restyles the existing run without
 * rebuilding the inlines.
 */
using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;

namespace CalsaTra.Styles.Controls;

public class TextBlockWithHighlightedPart : TextBlockWithSplitBase
{
    public static readonly DependencyProperty HighlightedStyleProperty = DependencyProperty.Register(nameof(HighlightedStyle), typeof(Style), typeof(TextBlockWithHighlightedPart), new PropertyMetadata());

    public Style HighlightedStyle
    {
        get => (Style)GetValue(HighlightedStyleProperty);
        set => SetValue(HighlightedStyleProperty, value);
    }

    protected override Inline? CreateSeparatedInline(string text, string fullText)
    {
        var run = new Run(text);
        run.SetBinding(StyleProperty, new Binding(nameof(HighlightedStyle)) { Source = this });
        return run;
    }
}
