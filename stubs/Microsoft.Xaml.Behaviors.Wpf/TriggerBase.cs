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
        foreach (var action in Actions)
        {
            action.Detach();
        }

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
            // An action added after the trigger was attached gets the element on first use.
            if (action.AssociatedObject == null)
            {
                action.Attach(AssociatedObject);
            }

            action.CallInvoke(parameter);
        }
    }
}
