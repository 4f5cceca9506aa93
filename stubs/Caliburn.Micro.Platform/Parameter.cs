// Stand-in for Caliburn.Micro's WPF platform: a value passed to the method an ActionMessage calls.
using System.Windows;

namespace Caliburn.Micro;

/// <summary>
/// One argument of an ActionMessage.
/// </summary>
public class Parameter : DependencyObject
{
    public static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register(nameof(Value), typeof(object), typeof(Parameter), new PropertyMetadata(null));

    public object Value
    {
        get => GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }
}
