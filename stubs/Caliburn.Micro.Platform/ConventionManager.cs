// Stand-in for Caliburn.Micro's WPF platform: per element type, the property a name binds and the event that runs an action.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using EventTrigger = Microsoft.Xaml.Behaviors.EventTrigger;
using TriggerBase = Microsoft.Xaml.Behaviors.TriggerBase;

namespace Caliburn.Micro;

/// <summary>
/// What an element type does with a view model member of its name: the dependency property bound
/// to a property, and the trigger that calls a method.
/// </summary>
public class ElementConvention
{
    public DependencyProperty BindableProperty { get; set; }

    public Func<TriggerBase> CreateTrigger { get; set; }

    public Action<PropertyInfo, FrameworkElement, ElementConvention> ApplyBinding { get; set; }
}

/// <summary>
/// The element conventions: buttons act on Click, text boxes bind Text, items controls bind
/// ItemsSource, content controls show the view of the view model they hold.
/// </summary>
public static class ConventionManager
{
    private static readonly Dictionary<Type, ElementConvention> ElementConventions = new();

    /// <summary>
    /// Shows a view model as its located and bound view; other values are shown as they are.
    /// </summary>
    private static readonly IValueConverter ViewForModelConverter = new ViewForModel();

    static ConventionManager()
    {
        AddElementConvention<TextBlock>(TextBlock.TextProperty, "Loaded");
        AddElementConvention<TextBox>(TextBox.TextProperty, "TextChanged");
        AddElementConvention<ButtonBase>(ContentControl.ContentProperty, "Click");
        AddElementConvention<ContentControl>(ContentControl.ContentProperty, "Loaded").ApplyBinding =
            (property, element, convention) => SetBinding(property, element, convention, ViewForModelConverter);
        AddElementConvention<ItemsControl>(ItemsControl.ItemsSourceProperty, "Loaded").ApplyBinding =
            (property, element, convention) =>
            {
                SetBinding(property, element, convention, null);
                if (element is ItemsControl { ItemTemplate: null, ItemTemplateSelector: null } items
                    && string.IsNullOrEmpty(items.DisplayMemberPath))
                {
                    var content = new FrameworkElementFactory(typeof(ContentControl));
                    content.SetBinding(ContentControl.ContentProperty, new Binding { Converter = ViewForModelConverter });
                    items.ItemTemplate = new DataTemplate { VisualTree = content };
                }
            };
    }

    private static ElementConvention AddElementConvention<T>(DependencyProperty bindableProperty, string eventName)
    {
        var convention = new ElementConvention
        {
            BindableProperty = bindableProperty,
            CreateTrigger = () => new EventTrigger(eventName),
            ApplyBinding = (property, element, c) => SetBinding(property, element, c, null),
        };
        ElementConventions[typeof(T)] = convention;
        return convention;
    }

    /// <summary>
    /// The convention of the element type or of its nearest base type that has one.
    /// </summary>
    public static ElementConvention GetElementConvention(Type elementType)
    {
        for (var type = elementType; type != null; type = type.BaseType)
        {
            if (ElementConventions.TryGetValue(type, out var convention))
            {
                return convention;
            }
        }

        return null;
    }

    private static void SetBinding(PropertyInfo property, FrameworkElement element, ElementConvention convention, IValueConverter converter)
    {
        // A binding the view sets itself wins over the convention.
        if (BindingOperations.IsDataBound(element, convention.BindableProperty))
        {
            return;
        }

        element.SetBinding(convention.BindableProperty, new Binding(property.Name)
        {
            // A property without a public setter is read one way, so a text box cannot write to it.
            Mode = property.SetMethod?.IsPublic == true ? BindingMode.Default : BindingMode.OneWay,
            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
            Converter = converter,
        });
    }

    private sealed class ViewForModel : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || value is string || value.GetType().IsValueType)
            {
                return value;
            }

            var view = ViewLocator.LocateForModel(value, null, null);
            ViewModelBinder.Bind(value, view, null);
            return view;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as FrameworkElement)?.DataContext;
        }
    }
}
