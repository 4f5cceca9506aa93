// Stand-in for Microsoft.Xaml.Behaviors.Wpf: a trigger that runs its actions.
using System.Collections.ObjectModel;
using System.Windows;

namespace Microsoft.Xaml.Behaviors;

/// <summary>
/// Runs its actions, in order, when the trigger fires on the element it is attached to.
/// </summary>
public abstract class TriggerBase : DependencyObject
{
    public DependencyObject AssociatedObject { get; private set; }

    public Collection<TriggerAction> Actions { get; } = new Collection<TriggerAction>();

    public void Attach(DependencyObject dependencyObject)
    {
        AssociatedObject = dependencyObject;
        foreach (var action in Actions)
        {
            action.Attach(dependencyObject);
        }

        OnAttached();
    }

    public void Detach()
    {
        OnDetaching();
        AssociatedObject = null;
    }

    protected virtual void OnAttached()
    {
    }

    protected virtual void OnDetaching()
    {
    }

    protected void InvokeActions(object parameter)
    {
        foreach (var action in Actions)
        {
            action.CallInvoke(parameter);
        }
    }
}
