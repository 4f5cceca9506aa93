// Stand-in for Microsoft.Xaml.Behaviors.Wpf: an action a trigger runs.
using System.Windows;

namespace Microsoft.Xaml.Behaviors;

/// <summary>
/// Work done when the trigger it belongs to fires.
/// </summary>
public abstract class TriggerAction : DependencyObject
{
    public DependencyObject AssociatedObject { get; private set; }

    public void Attach(DependencyObject dependencyObject)
    {
        AssociatedObject = dependencyObject;
    }

    internal void CallInvoke(object parameter)
    {
        Invoke(parameter);
    }

    /// <summary>
    /// Does the action's work; the parameter is what the trigger fired with, such as an event's arguments.
    /// </summary>
    protected abstract void Invoke(object parameter);
}
