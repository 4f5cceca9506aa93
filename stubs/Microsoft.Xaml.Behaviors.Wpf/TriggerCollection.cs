// Stand-in for Microsoft.Xaml.Behaviors.Wpf: triggers attached to one element.
using System.Collections.ObjectModel;
using System.Windows;

namespace Microsoft.Xaml.Behaviors;

/// <summary>
/// Triggers of one element: a trigger is attached to the element when added and detached when removed.
/// </summary>
public sealed class TriggerCollection : Collection<TriggerBase>
{
    private readonly DependencyObject _associatedObject;

    internal TriggerCollection(DependencyObject associatedObject)
    {
        _associatedObject = associatedObject;
    }

    protected override void InsertItem(int index, TriggerBase item)
    {
        base.InsertItem(index, item);
        item.Attach(_associatedObject);
    }

    protected override void RemoveItem(int index)
    {
        this[index].Detach();
        base.RemoveItem(index);
    }
}
