// Stand-in for Caliburn.Micro's WPF platform: binds a view to its view model by x:Name.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using Microsoft.Xaml.Behaviors;

namespace Caliburn.Micro;

/// <summary>
/// Makes the view model the view's DataContext, wires the named elements of the view by
/// convention and attaches the view to the view model.
/// </summary>
public static class ViewModelBinder
{
    private static readonly DependencyProperty ConventionsAppliedProperty = DependencyProperty.RegisterAttached(
        "ConventionsApplied", typeof(bool), typeof(ViewModelBinder), new PropertyMetadata(false));

    /// <summary>
    /// A named element whose name is a method of the view model (or the method without its "Async"
    /// ending) calls that method on its convention's event, enabled by a "Can" property of the same
    /// name when there is one; any other element named like a property is bound to it.
    /// </summary>
    public static void Bind(object viewModel, DependencyObject view, object context)
    {
        if (view is FrameworkElement element)
        {
            element.DataContext = viewModel;
            if (!(bool)element.GetValue(ConventionsAppliedProperty))
            {
                element.SetValue(ConventionsAppliedProperty, true);
                ApplyConventions(viewModel.GetType(), element);
            }
        }

        if (viewModel is IViewAware viewAware)
        {
            viewAware.AttachView(view, context);
        }
    }

    private static void ApplyConventions(Type viewModelType, FrameworkElement view)
    {
        var bound = new HashSet<string>();

        foreach (var method in viewModelType.GetMethods(BindingFlags.Public | BindingFlags.Instance))
        {
            var name = method.Name;
            if (view.FindName(name) == null && name.EndsWith("Async", StringComparison.Ordinal))
            {
                name = name[..^"Async".Length];
            }

            if (method.IsSpecialName || bound.Contains(name)
                || view.FindName(name) is not FrameworkElement element
                || ConventionManager.GetElementConvention(element.GetType()) is not { } convention)
            {
                continue;
            }

            var trigger = convention.CreateTrigger();
            trigger.Actions.Add(new ActionMessage { MethodName = name });
            Interaction.GetTriggers(element).Add(trigger);
            if (viewModelType.GetProperty("Can" + name) != null)
            {
                element.SetBinding(UIElement.IsEnabledProperty, new Binding("Can" + name));
            }

            bound.Add(name);
        }

        foreach (var property in viewModelType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
        {
            if (bound.Contains(property.Name)
                || view.FindName(property.Name) is not FrameworkElement element
                || ConventionManager.GetElementConvention(element.GetType()) is not { } convention)
            {
                continue;
            }

            convention.ApplyBinding(property, element, convention);
            bound.Add(property.Name);
        }
    }
}
