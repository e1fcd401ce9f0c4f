using System;
using System.Collections.Generic;
using System.Linq;

namespace Dazzle.BaseClassLibrary.Collections.Generic
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// The items for which predicate is false, in order.
        /// </summary>
        public static IEnumerable<T> ExceptWhere<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            return source.Where(item => !predicate(item));
        }

        /// <summary>
        /// The items' strings joined with separator between them.
        /// </summary>
        public static string StringJoin<T>(this IEnumerable<T> source, string separator)
        {
            return string.Join(separator, source);
        }
    }
}
