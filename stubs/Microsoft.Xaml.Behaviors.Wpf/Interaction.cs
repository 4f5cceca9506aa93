// Stand-in for Microsoft.Xaml.Behaviors.Wpf: the attached trigger list of an element.
using System.Windows;

namespace Microsoft.Xaml.Behaviors;

/// <summary>
/// Holds the triggers attached to an element.
/// </summary>
public static class Interaction
{
    private static readonly DependencyProperty TriggersProperty = DependencyProperty.RegisterAttached(
        "ShadowTriggers", typeof(TriggerCollection), typeof(Interaction), new PropertyMetadata(null));

    /// <summary>
    /// Returns the element's triggers, creating the list on first use.
    /// </summary>
    public static TriggerCollection GetTriggers(DependencyObject obj)
    {
        var triggers = (TriggerCollection)obj.GetValue(TriggersProperty);
        if (triggers == null)
        {
            triggers = new TriggerCollection(obj);
            obj.SetValue(TriggersProperty, triggers);
        }

        return triggers;
    }
}
