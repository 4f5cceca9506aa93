// Stand-in for Caliburn.Micro's WPF platform: finds the view of a view model by name.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Caliburn.Micro;

/// <summary>
/// Finds a view model's view: the type named like the view model without its "Model" ending
/// ("...LoginViewModel" -> "...LoginView"), in the view model's assembly.
/// </summary>
public static class ViewLocator
{
    /// <summary>
    /// Returns the view the model already holds for this context, taken from the window or content
    /// control that still holds it, when it is free to show again, else a new view.
    /// </summary>
    public static UIElement LocateForModel(object model, DependencyObject displayLocation, object context)
    {
        // A window cannot be shown again once closed, and an element cannot have two parents.
        if (model is IViewAware viewAware
            && viewAware.GetView(context) is FrameworkElement cached and not Window)
        {
            if (cached.Parent is ContentControl oldParent)
            {
                oldParent.Content = null;
            }

            if (cached.Parent == null && VisualTreeHelper.GetParent(cached) == null)
            {
                return cached;
            }
        }

        return LocateForModelType(model.GetType());
    }

    private static UIElement LocateForModelType(Type modelType)
    {
        var name = modelType.FullName!;
        var viewName = name.EndsWith("ViewModel", StringComparison.Ordinal) ? name[..^"Model".Length] : name;
        var viewType = modelType.Assembly.GetType(viewName);
        if (viewType == null || !typeof(UIElement).IsAssignableFrom(viewType))
        {
            return new TextBlock { Text = $"Cannot find view for {modelType}." };
        }

        return (UIElement)Activator.CreateInstance(viewType)!;
    }
}
