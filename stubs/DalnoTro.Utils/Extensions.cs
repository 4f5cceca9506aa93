// Stand-in for the maker's DalnoTro.Utils library: only the members this repository calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace DalnoTro.Utils
{
    [AttributeUsage(AttributeTargets.Field)]
    public class StringValueAttribute : Attribute
    {
        public StringValueAttribute(string value)
        {
        }
    }

    public static class IEnumerableExtensions
    {
        public static void Apply<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
                action(item);
        }

        public static IEnumerable<T> Modify<T>(this IEnumerable<T> source, Action<T> action)
        {
            var items = source.ToList();
            items.ForEach(action);
            return items;
        }

        /// <summary>Order-insensitive hash of the elements.</summary>
        public static int GetIEnumerableHashCode<T>(this IEnumerable<T> source) =>
            source?.Aggregate(0, (hash, item) => hash ^ EqualityComparer<T>.Default.GetHashCode(item)) ?? 0;
    }

    public static class ReflectionMethodCallHelper
    {
        /// <summary>Compiles a call of a one-parameter instance method as (target, argument) => result.</summary>
        public static Func<object, object, TR> OptimizeToFunc<TR>(this MethodInfo method)
        {
            var target = Expression.Parameter(typeof(object), "target");
            var argument = Expression.Parameter(typeof(object), "argument");
            var call = Expression.Call(
                Expression.Convert(target, method.DeclaringType!),
                method,
                Expression.Convert(argument, method.GetParameters()[0].ParameterType));
            return Expression.Lambda<Func<object, object, TR>>(Expression.Convert(call, typeof(TR)), target, argument).Compile();
        }
    }

    public static class DateTimeExtensions
    {
        public static long ToUnixTimeMilliseconds(this DateTime dateTime) => new DateTimeOffset(dateTime).ToUnixTimeMilliseconds();
    }

    public static class TimeSpanExtensions
    {
        /// <summary>The nearest whole multiple of <paramref name="interval"/>; halves round away from zero.</summary>
        public static TimeSpan RoundToNearest(this TimeSpan value, TimeSpan interval) =>
            TimeSpan.FromTicks((long)Math.Round(value.Ticks / (double)interval.Ticks, MidpointRounding.AwayFromZero) * interval.Ticks);
    }

    public static class StringExtensions
    {
        public static void EnsureDirectoryExists(this string path) => Directory.CreateDirectory(path);

        /// <summary>The first <paramref name="length"/> characters, or the whole string when it is shorter.</summary>
        public static string Left(this string value, int length) => value.Length <= length ? value : value.Substring(0, length);
    }

    /// <summary>A point on the earth; distances in metres.</summary>
    public class GeoCoordinate
    {
        private const double EarthRadiusMetres = 6_371_000;

        private GeoCoordinate(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        /// <summary>None for a missing, NaN or out-of-range coordinate.</summary>
        public static Option<GeoCoordinate> Create(double? latitude, double? longitude) =>
            latitude is >= -90 and <= 90 && longitude is >= -180 and <= 180
                ? new GeoCoordinate(latitude.Value, longitude.Value)
                : Option<GeoCoordinate>.None;

        /// <summary>Great-circle (haversine) distance in metres.</summary>
        public double GetDistanceTo(GeoCoordinate other)
        {
            double Radians(double degrees) => degrees * Math.PI / 180;
            var dLat = Radians(other.Latitude - Latitude);
            var dLon = Radians(other.Longitude - Longitude);
            var a = Math.Pow(Math.Sin(dLat / 2), 2) +
                    Math.Cos(Radians(Latitude)) * Math.Cos(Radians(other.Latitude)) * Math.Pow(Math.Sin(dLon / 2), 2);
            return 2 * EarthRadiusMetres * Math.Asin(Math.Min(1, Math.Sqrt(a)));
        }

        public override string ToString() => $"{Latitude}, {Longitude}";
    }
}
