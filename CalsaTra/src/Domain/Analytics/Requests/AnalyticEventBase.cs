/*
 * Base for analytics events: subclasses supply category, action and label, and ToString shows
 * "Category: Action", adding the label in parentheses when it is non-empty.
 */
using System;

namespace CalsaTra.Domain.Analytics.Requests
{
    public abstract class AnalyticEventBase
    {
        public abstract string Category { get; }
        public abstract string Action { get; }
        public abstract string Label { get; }

        public override string ToString() => String.IsNullOrEmpty(Label)
            ? $"{Category}: {Action}"
            : $"{Category}: {Action} ({Label})";
    }
}
