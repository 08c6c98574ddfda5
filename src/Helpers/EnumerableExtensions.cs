/*
 * Small sequence helpers: MyJoin wraps string.Join for a char or a string separator, and
 * TakeAllButLast drops the last element, giving an empty sequence for zero or one items.
 */
using System.Collections.Generic;
using System.Linq;

namespace IxteRex.Helpers
{
    public static class EnumerableExtensions
    {
        public static string MyJoin(this IEnumerable<string> items, char separator)
        {
            return string.Join(separator, items);
        }

        public static string MyJoin(this IEnumerable<string> items, string separator)
        {
            return string.Join(separator, items);
        }

        public static IEnumerable<T> TakeAllButLast<T>(this IEnumerable<T> items)
        {
            return items.SkipLast(1);
        }
    }
}
