using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Zenvolin.Utilities
{
    /// <summary>
    /// Extension methods for <see cref="IEnumerable{T}"/>.
    /// </summary>
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Iterates through <paramref name="e"/>, but ignores all items.
        /// </summary>
        public static void Enumerate(this IEnumerator e)
        {
            while (e.MoveNext()) ;
        }

        /// <summary>
        /// Iterates through <paramref name="e"/>, but ignores all items.
        /// </summary>
        public static void Enumerate(this IEnumerable e)
        {
            // IEnumerator itself is not IDisposable, but the enumerators of generic collections
            // and iterators are, and disposing them runs pending finally blocks. When the cast
            // yields null, using does nothing.
            var enumerator = e.GetEnumerator();
            using (enumerator as IDisposable)
                enumerator.Enumerate();
        }

        /// <summary>
        /// Flattens a collection of collecitons into a single collection.
        /// </summary>
        public static IEnumerable<T> Flatten<T>(this IEnumerable<IEnumerable<T>> nested) => nested.SelectMany(x => x);

        /// <summary>
        /// Performs the given <paramref name="action"/> for every item in <paramref name="e"/>.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> e, Action<T> action)
        {
            foreach (var item in e)
                action(item);
        }

        /// <summary>
        /// Performs the given <paramref name="action"/> for every item in <paramref name="e"/>.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> e, Action<T, int> action)
        {
            // Starts at -1 so the pre-increment passes 0 for the first item.
            var index = -1;
            foreach (var item in e)
                action(item, ++index);
        }

        /// <summary>
        /// Performs the given <paramref name="action"/> for every item in <paramref name="e"/>.
        /// The <paramref name="action"/> is called the first time the item is about to be yielded.
        /// </summary>
        public static IEnumerable<T> Each<T>(this IEnumerable<T> e, Action<T> action)
        {
            // Lazy: nothing runs until the result is enumerated, and every enumeration calls
            // action again for each item pulled.
            foreach (var item in e)
            {
                // action runs before the item reaches the consumer. If it throws, the item is
                // never yielded, and items the consumer never pulls never see action.
                action(item);
                yield return item;
            }
        }
        
        /// <summary>
        /// Performs the given <paramref name="action"/> for every item in <paramref name="e"/>.
        /// The <paramref name="action"/> is called the first time the item is about to be yielded.
        /// </summary>
        public static IEnumerable<T> Each<T>(this IEnumerable<T> e, Action<T, int> action)
        {
            var i = -1;
            foreach (var item in e)
            {
                action(item, ++i);
                yield return item;
            }
        }

        /// <summary>
        /// Creates an order-preserving enumerable, where further sorting is no-op.
        /// </summary>
        public static IOrderedEnumerable<T> AsOrdered<T>(this IEnumerable<T> e)
            => new NoopOrderedEnumerable<T>(e);

        private class NoopOrderedEnumerable<T> : IOrderedEnumerable<T>
        {
            /// <summary>
            /// Held by reference, not copied: every enumeration enumerates the source again and
            /// sees its current contents.
            /// </summary>
            private IEnumerable<T> source;

            public NoopOrderedEnumerable(IEnumerable<T> e) => source = e;

            /// <summary>
            /// A following ThenBy or ThenByDescending lands here and sorts the whole source by that
            /// key. Because OrderBy is stable, items with equal keys keep their source order.
            /// </summary>
            public IOrderedEnumerable<T> CreateOrderedEnumerable<TKey>(Func<T, TKey> keySelector, IComparer<TKey>? comparer, bool descending)
                => descending
                ? source.OrderByDescending(keySelector, comparer)
                : source.OrderBy(keySelector, comparer);

            /// <summary>
            /// Without a further sort, enumeration passes the source through in its own order,
            /// unsorted.
            /// </summary>
            public IEnumerator<T> GetEnumerator() => source.GetEnumerator();
            IEnumerator IEnumerable.GetEnumerator() => ((IEnumerable)source).GetEnumerator();
        }

        /// <summary>
        /// Traverses some hierarchy relationship until no more items are returned.
        /// </summary>
        /// <param name="item">The item to start from.</param>
        /// <param name="walker">Function that returns a related parent item.</param>
        public static IEnumerable<T> Walk<T>(this T item, Func<T, T> walker)
            where T : class
            => item.Walk(walker, (_, x) => x);

        /// <summary>
        /// Traverses some hierarchy relationship until no more items are returned.
        /// </summary>
        /// <param name="item">The item to start from.</param>
        /// <param name="walker">Function that returns a related parent item.</param>
        /// <param name="resultSelector">Selects a result based on previous and current value.</param>
        public static IEnumerable<TResult> Walk<T, TResult>(this T item, Func<T, T> walker, Func<T, T, TResult> resultSelector)
            where T : class
        {
            // The first result selector call gets null as previous. For a to b, with walker(b)
            // returning null, the results are (null, a) and (a, b).
            T previous = default!;
            // A null start yields nothing. The walk ends only when walker returns null, so a chain
            // that loops back never ends.
            while (item is not null)
            {
                yield return resultSelector(previous, item);
                previous = item;
                // Called only once the consumer asks for the next result.
                item = walker(item);
            }
        }

        /// <summary>
        /// Traverses some hierarchy relationship until no more items are returned.
        /// </summary>
        /// <param name="item">The item to start from.</param>
        /// <param name="walker">Function that returns a collection of related parent items.</param>
        public static IEnumerable<T> WalkMany<T>(this T item, Func<T, IEnumerable<T>> walker)
            => item.WalkMany(walker, (_, x) => x);

        /// <summary>
        /// Traverses some hierarchy relationship until no more items are returned.
        /// </summary>
        /// <param name="item">The item to start from.</param>
        /// <param name="walker">Function that returns a collection of related parent items.</param>
        /// <param name="resultSelector">Selects a result based on previous and current value.</param>
        public static IEnumerable<TResult> WalkMany<T, TResult>(this T item, Func<T, IEnumerable<T>> walker, Func<T, T, TResult> resultSelector)
            => item.Yield().SelectWalk(walker, resultSelector);

        /// <summary>
        /// Traverses some hierarchy relationship for each item in a collection until no more items are returned.
        /// </summary>
        /// <param name="items">The items to start from.</param>
        /// <param name="walker">Function that returns a collection of related parent items.</param>
        public static IEnumerable<T> SelectWalk<T>(this IEnumerable<T> items, Func<T, IEnumerable<T>> walker)
            => items.SelectWalk(walker, (_, x) => x);

        /// <summary>
        /// Traverses some hierarchy relationship for each item in a collection until no more items are returned.
        /// </summary>
        /// <param name="items">The items to start from.</param>
        /// <param name="walker">Function that returns a collection of related parent items.</param>
        /// <param name="resultSelector">Selects a result based on previous and current value.</param>
        public static IEnumerable<TResult> SelectWalk<T, TResult>(this IEnumerable<T> items, Func<T, IEnumerable<T>> walker, Func<T, T, TResult> resultSelector)
            => items.SelectWalk(default!, walker, resultSelector);

        /// <summary>
        /// Depth-first, pre-order: each item is yielded, then everything reached from it, before
        /// its next sibling. Previous is the item whose walker produced the current one. For r with
        /// children a and b, where a has child c, the result selector sees (null, r), (r, a), (a,
        /// c), (r, b).
        /// </summary>
        internal static IEnumerable<TResult> SelectWalk<T, TResult>(this IEnumerable<T> items, T previous, Func<T, IEnumerable<T>> walker, Func<T, T, TResult> resultSelector)
        {
            foreach (var current in items)
            {
                // The item is yielded before walker is called on it, so stopping early skips that
                // call. A null from walker counts as no children. Each level nests one more
                // iterator, so every result passes up through all levels above it. A walker that
                // leads back to an earlier item never ends.
                yield return resultSelector(previous, current);

                // Try walk...
                foreach (var result in walker(current).EmptyIfNull().SelectWalk(current, walker, resultSelector))
                    yield return result;
            }
        }

        /// <summary>
        /// Selects an additional result for each item over a sequence.
        /// </summary>
        public static IEnumerable<(T Item, TResult result)> With<T, TResult>(this IEnumerable<T> e, Func<T, TResult> selector)
            => e.Select(x => (x, selector(x)));

        /// <summary>
        /// Selects an additional result for each item over a sequence.
        /// </summary>
        public static IEnumerable<(T Item, TResult result)> With<T, TResult>(this IEnumerable<T> e, Func<T, int, TResult> selector)
            => e.Select((x, i) => (x, selector(x, i)));

        /// <summary>
        /// Selects an additional not-<see langword="null"/> result for each item over a sequence.
        /// </summary>
        public static IEnumerable<(T Item, TResult result)> WithNotNull<T, TResult>(this IEnumerable<T> e, Func<T, TResult> selector)
            => e.With(selector).Where(x => x.Item2 is not null)!;

        /// <summary>
        /// Selects an additional not-<see langword="null"/> result for each item over a sequence.
        /// </summary>
        public static IEnumerable<(T Item, TResult result)> WithNotNull<T, TResult>(this IEnumerable<T> e, Func<T, int, TResult> selector)
            => e.With<T, TResult>(selector).Where(x => x.Item2 is not null)!;

        /// <summary>
        /// Selects an additional not-<see langword="null"/> result for each item over a sequence.
        /// </summary>
        public static IEnumerable<(T Item, TResult result)> WithNotNull<T, TResult>(this IEnumerable<T> e, Func<T, TResult?> selector)
            where TResult : struct
            => e.With(selector).Where(x => x.Item2.HasValue).Select(x => (x.Item1, x.Item2!.Value));

        /// <summary>
        /// Selects an additional not-<see langword="null"/> result for each item over a sequence.
        /// </summary>
        public static IEnumerable<(T Item, TResult result)> WithNotNull<T, TResult>(this IEnumerable<T> e, Func<T, int, TResult?> selector)
            where TResult : struct
            => e.With(selector).Where(x => x.Item2.HasValue).Select(x => (x.Item1, x.Item2!.Value));

        /// <summary>
        /// Selects an additional collection of results for each item over a sequence.
        /// </summary>
        public static IEnumerable<(T Item, TResult result)> WithMany<T, TResult>(this IEnumerable<T> e, Func<T, IEnumerable<TResult>> selector)
            => e.SelectMany(x => selector(x).Select(y => (x, y)));

        /// <summary>
        /// Selects an additional collection of results for each item over a sequence.
        /// </summary>
        public static IEnumerable<(T Item, TResult result)> WithMany<T, TResult>(this IEnumerable<T> e, Func<T, int, IEnumerable<TResult>> selector)
            => e.SelectMany((x, i) => selector(x, i).Select(y => (x, y)));

        /// <summary>
        /// Selects an additional collection of results for each item over a sequence.
        /// </summary>
        public static IEnumerable<(T Item, TResult result)> WithMany<T, TResult, TCollection>(this IEnumerable<T> e, Func<T, IEnumerable<TCollection>> collectionSelector, Func<T, TCollection, TResult> resultSelector)
            => e.SelectMany(collectionSelector, (x, c) => (x, resultSelector(x, c)));

        /// <summary>
        /// Selects an additional collection of results for each item over a sequence.
        /// </summary>
        public static IEnumerable<(T Item, TResult result)> WithMany<T, TResult, TCollection>(this IEnumerable<T> e, Func<T, int, IEnumerable<TCollection>> collectionSelector, Func<T, TCollection, TResult> resultSelector)
            => e.SelectMany(collectionSelector, (x, c) => (x, resultSelector(x, c)));
    }
}
