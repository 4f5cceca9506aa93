// Stand-in for Caliburn.Micro's WPF platform: a trigger action that calls a method of the element's DataContext.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using TriggerAction = Microsoft.Xaml.Behaviors.TriggerAction;

namespace Caliburn.Micro;

/// <summary>
/// Calls MethodName (or MethodName + "Async") on the DataContext of the element the trigger fired on,
/// with the values of Parameters; "$eventArgs" stands for the arguments of the event that fired.
/// </summary>
public class ActionMessage : TriggerAction
{
    public string MethodName { get; set; }

    public Collection<Parameter> Parameters { get; } = new Collection<Parameter>();

    protected override void Invoke(object eventArgs)
    {
        var target = ((FrameworkElement)AssociatedObject).DataContext;
        var values = Parameters
            .Select(p => string.Equals(p.Value as string, "$eventArgs", StringComparison.OrdinalIgnoreCase) ? eventArgs : p.Value)
            .ToArray();
        var method = FindMethod(target.GetType(), MethodName, values.Length)
                     ?? FindMethod(target.GetType(), MethodName + "Async", values.Length)
                     ?? throw new MissingMethodException(target.GetType().FullName, MethodName);

        // Optional parameters left out, such as TryCloseAsync's dialog result, take their defaults.
        var arguments = values.Concat(method.GetParameters().Skip(values.Length).Select(p => p.DefaultValue)).ToArray();
        if (method.Invoke(target, arguments) is Task task)
        {
            Observe(task);
        }
    }

    private static MethodInfo FindMethod(Type type, string name, int argumentCount)
    {
        return type.GetMethods(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(m =>
        {
            var parameters = m.GetParameters();
            return m.Name == name
                   && parameters.Length >= argumentCount
                   && parameters.Skip(argumentCount).All(p => p.IsOptional);
        });
    }

    // An exception of the awaited method surfaces on the dispatcher, as from an event handler.
    private static async void Observe(Task task)
    {
        await task;
    }
}
