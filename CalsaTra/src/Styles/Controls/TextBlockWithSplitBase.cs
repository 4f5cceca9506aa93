/*
 * A text block that splits its Text at square brackets into plain text around one inline that a
 * subclass builds for the bracketed part. Setting Text stores the raw string and rebuilds Inlines
 * from it; a static list of instances currently rebuilding stops both the Text change callback and
 * RebuildInlines from re-entering for the same instance while Inlines are being replaced.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using Brushes = System.Windows.Media.Brushes;

namespace CalsaTra.Styles.Controls;

public abstract class TextBlockWithSplitBase : System.Windows.Controls.TextBlock
{
    private static readonly char[] Separators = { '[', ']' };

    private static readonly List<TextBlockWithSplitBase> _currentlyUpdating = [];

    private string? _rawText;

    static TextBlockWithSplitBase()
    {
        FrameworkPropertyMetadata textPropertyOverrideMetadata = new(OnTextChanged);

        TextProperty.OverrideMetadata(typeof(TextBlockWithSplitBase), textPropertyOverrideMetadata);
    }

    private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
    {
        if (d is not TextBlockWithSplitBase textBlock)
        {
            throw new ArgumentException("Text changed sender is supposed to be TextBlockWithSplitBase");
        }

        if (_currentlyUpdating.Contains(textBlock))
        {
            return;
        }

        string newValue = args.NewValue as string
            ?? throw new ArgumentException("Text changed NewValue is supposed to be string");

        textBlock._rawText = newValue;
        textBlock.RebuildInlines();
    }

    protected abstract Inline? CreateSeparatedInline(string text, string fullText);

    protected void RebuildInlines()
    {
        if (_currentlyUpdating.Contains(this))
        {
            return;
        }

        try
        {
            _currentlyUpdating.Add(this);
            Inlines.Clear();
            var text = _rawText;

            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            // Only the first three pieces are used: "Press [here] now" gives "Press ", "here" and
            // " now"; text after a second bracket pair is not shown, and "a]b" treats "b" as the
            // bracketed part.
            string[] parts = text.Split(Separators);

            if (parts.Length >= 1 && !string.IsNullOrEmpty(parts[0]))
            {
                Inlines.Add(parts[0]);
            }

            if (parts.Length >= 2 && !string.IsNullOrEmpty(parts[1]))
            {
                // The full text passed on is the pieces joined without brackets, so "Press [here]
                // now" yields "Press here now".
                Inlines.Add(CreateSeparatedInline(parts[1], string.Join(string.Empty, parts)));
            }

            if (parts.Length >= 3 && !string.IsNullOrEmpty(parts[2]))
            {
                Inlines.Add(parts[2]);
            }
        }
        finally
        {
            _currentlyUpdating.Remove(this);
        }
    }
}
