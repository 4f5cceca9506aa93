// Stand-in for Microsoft.Xaml.Behaviors.Wpf: a trigger fired by an event of its element.
using System;
using System.Reflection;

namespace Microsoft.Xaml.Behaviors;

/// <summary>
/// Fires when the named event of the element it is attached to is raised, passing the event's arguments.
/// </summary>
public class EventTrigger : TriggerBase
{
    private static readonly MethodInfo OnEventMethod =
        typeof(EventTrigger).GetMethod(nameof(OnEvent), BindingFlags.NonPublic | BindingFlags.Instance);

    private readonly string _eventName;
    private EventInfo _event;
    private Delegate _handler;

    public EventTrigger(string eventName)
    {
        _eventName = eventName;
    }

    protected override void OnAttached()
    {
        _event = AssociatedObject.GetType().GetEvent(_eventName)
                 ?? throw new ArgumentException($"{AssociatedObject.GetType().Name} has no event {_eventName}.");
        // Every event handler type takes (sender, some EventArgs), so one handler serves them all.
        _handler = Delegate.CreateDelegate(_event.EventHandlerType!, this, OnEventMethod);
        _event.AddEventHandler(AssociatedObject, _handler);
    }

    protected override void OnDetaching()
    {
        _event?.RemoveEventHandler(AssociatedObject, _handler);
        _event = null;
        _handler = null;
    }

    private void OnEvent(object sender, EventArgs eventArgs)
    {
        InvokeActions(eventArgs);
    }
}
