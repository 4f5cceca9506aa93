/*
 * Compares two sequences element by element, treating two nulls as equal and exactly one null as
 * unequal.
 */
using System.Collections.Generic;
using System.Linq;

namespace CalsaTra.Domain
{
    public static class Extensions
    {
        public static bool SequenceEqualsNullProof<T>(this IEnumerable<T> first, IEnumerable<T> second)
        {
            return first == null && second == null || first != null && second != null && first.SequenceEqual(second);
        }
    }
}
