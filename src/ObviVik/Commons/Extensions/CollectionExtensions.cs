/*
 * Builds a HashSet from any sequence, dropping duplicates under the default comparer.
 */
using System.Collections.Generic;

namespace ObviVik.Commons.Extensions
{
    public static class CollectionExtensions
    {
        public static HashSet<T> ToHashSet<T>(this IEnumerable<T> source) => new HashSet<T>(source);
    }
}
