// Stand-in for the maker's DalnoTro.Utils library: only the members this repository calls.
using System;
using System.Collections.Generic;

namespace DalnoTro.Utils
{
    /// <summary>An optional value; <c>default</c> is None.</summary>
    public readonly struct Option<T> : IEquatable<Option<T>>
    {
        private readonly T _value;

        private Option(T value)
        {
            _value = value;
            HasValue = value != null;
        }

        public bool HasValue { get; }

        public T Value => HasValue ? _value : throw new InvalidOperationException($"Option<{typeof(T).Name}> has no value");

        public static Option<T> None => default;

        public static Option<T> Some(T value) => new Option<T>(value);

        public static implicit operator Option<T>(T value) => new Option<T>(value);

        public static implicit operator T(Option<T> option) => option._value;

        public T IfNull(T fallback) => HasValue ? _value : fallback;

        public TR Match<TR>(Func<TR> none, Func<T, TR> some) => HasValue ? some(_value) : none();

        public bool Equals(Option<T> other) =>
            HasValue == other.HasValue && (!HasValue || EqualityComparer<T>.Default.Equals(_value, other._value));

        public override bool Equals(object obj) => obj is Option<T> other && Equals(other);

        public override int GetHashCode() => HasValue ? EqualityComparer<T>.Default.GetHashCode(_value) : 0;

        public override string ToString() => HasValue ? $"Some({_value})" : "None";
    }

    public static class Option
    {
        public static Option<T> Some<T>(T value) => Option<T>.Some(value);

        public static Option<T> None<T>() => Option<T>.None;
    }

    public static class OptionExtensions
    {
        public static Option<T> ToOption<T>(this T value) => value;

        public static T? ToNullable<T>(this Option<T> option) where T : struct => option.HasValue ? option.Value : null;
    }
}
