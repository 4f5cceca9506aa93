// Stand-in for the maker's Melranex.DependencyInjection library: only the members this repository calls.
using System;

namespace Melranex.DependencyInjection.Attributes
{
    /// <summary>
    /// Marks a parameter that must not be null; it carries no behaviour of its own.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.ReturnValue)]
    public sealed class NotNullAttribute : Attribute
    {
    }
}
