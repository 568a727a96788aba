/*
 * Provides a left outer join over two sequences. Each outer item is paired with every inner item
 * that shares its key, or with default(TInner) when none match.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brarovo.Front.Api.EfstaFr.Helpers
{
    internal static class EnumerableExtensions
    {
        public static IEnumerable<(TOuter outer, TInner inner)> LeftOuterJoin<TOuter, TInner, TKey>(this IEnumerable<TOuter> outer,
            IEnumerable<TInner> inner, Func<TOuter, TKey> outerKeySelector, Func<TInner, TKey> innerKeySelector)
        {
            // Arguments are checked here, outside the iterator, so a null fails at the call
            // instead of when the result is first enumerated.
            if (outer == null)
                throw new ArgumentNullException(nameof(outer));
            if (inner == null)
                throw new ArgumentNullException(nameof(inner));
            if (outerKeySelector == null)
                throw new ArgumentNullException(nameof(outerKeySelector));
            if (innerKeySelector == null)
                throw new ArgumentNullException(nameof(innerKeySelector));

            return LeftOuterJoinCore(outer, inner, outerKeySelector, innerKeySelector);
        }

        private static IEnumerable<(TOuter outer, TInner inner)> LeftOuterJoinCore<TOuter, TInner, TKey>(this IEnumerable<TOuter> outer,
            IEnumerable<TInner> inner, Func<TOuter, TKey> outerKeySelector, Func<TInner, TKey> innerKeySelector)
        {
            // The inner sequence is read once, on first enumeration, and grouped by key. Outer
            // items are then streamed in their original order.
            var groupedInner = inner.ToLookup(innerKeySelector);

            foreach (TOuter outerItem in outer)
            {
                TKey key = outerKeySelector(outerItem);
                // Example: with outer [1, 2] and two inner items keyed 1, the join yields two
                // pairs for 1 and one pair (2, default) for 2.
                if (groupedInner.Contains(key))
                {
                    foreach (TInner innerItem in groupedInner[key])
                        yield return (outerItem, innerItem);
                }
                else
                {
                    yield return (outerItem, default(TInner));
                }
            }
        }
    }
}
