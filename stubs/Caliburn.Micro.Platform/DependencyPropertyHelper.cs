// Stand-in for Caliburn.Micro's WPF platform: registration of dependency properties.
using System;
using System.Windows;

namespace Caliburn.Micro;

/// <summary>
/// Registers dependency properties from a default value and a change callback.
/// </summary>
public static class DependencyPropertyHelper
{
    public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType,
        object defaultValue, PropertyChangedCallback propertyChangedCallback)
    {
        return DependencyProperty.RegisterAttached(name, propertyType, ownerType,
            new PropertyMetadata(defaultValue, propertyChangedCallback));
    }
}
