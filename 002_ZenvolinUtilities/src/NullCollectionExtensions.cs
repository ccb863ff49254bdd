/*
 * Turns null collections and strings into empty ones, and filters null items out of sequences or
 * keeps only the null ones. Each EmptyIfNull overload returns the given instance unchanged when it
 * is not null. Otherwise the interface and array overloads hand back a shared empty instance: an
 * empty array, or the cached immutable set or dictionary held below. The List, HashSet and
 * Dictionary overloads instead build a new empty instance on every call, so anything added to it
 * is not seen by the code that held the null. The WhereNotNull and WhereNull filters are lazy LINQ
 * queries, and their struct overloads unwrap or test Nullable values.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Zenvolin.Utilities
{
    /// <summary>
    /// Extension methods that provide empty object equivalents of null collections.
    /// </summary>
    public static class NullCollectionExtensions
    {
        /// <inheritdoc cref="string.Empty"/>
        public static string EmptyIfNull(this string? self)
            => self ?? string.Empty;

        /// <inheritdoc cref="Array.Empty{T}"/>
        public static IEnumerable<T> EmptyIfNull<T>([NotNullIfNotNull(nameof(self))] this IEnumerable<T>? self)
            => self ?? Array.Empty<T>();

        /// <inheritdoc cref="Array.Empty{T}"/>
        public static IReadOnlyCollection<T> EmptyIfNull<T>([NotNullIfNotNull(nameof(self))] this IReadOnlyCollection<T>? self)
            => self ?? Array.Empty<T>();

        /// <inheritdoc cref="Array.Empty{T}"/>
        public static IReadOnlyList<T> EmptyIfNull<T>([NotNullIfNotNull(nameof(self))] this IReadOnlyList<T>? self)
            => self ?? Array.Empty<T>();

        /// <inheritdoc cref="ImmutableHashSet{T}.Empty"/>
        public static IReadOnlySet<T> EmptyIfNull<T>([NotNullIfNotNull(nameof(self))] this IReadOnlySet<T>? self)
            => self ?? EmptySet<T>.Value;

        /// <summary>
        /// Holds one empty set for each element type T, because a static field in a generic class
        /// exists once per closed type. The IReadOnlySet and ISet overloads both return this
        /// instance when given null.
        /// </summary>
        private static class EmptySet<T>
        {
            /// <summary>
            /// Nothing can change this shared instance: an immutable set returns a new set from
            /// Add, and its ISet mutating members throw NotSupportedException. A caller that tries
            /// to fill the result of the ISet overload therefore fails instead of changing the set
            /// for everyone else.
            /// </summary>
            public static readonly ImmutableHashSet<T> Value = ImmutableHashSet<T>.Empty;
        }

        /// <inheritdoc cref="ImmutableDictionary{TKey, TValue}.Empty"/>
        public static IReadOnlyDictionary<TKey, TValue> EmptyIfNull<TKey, TValue>([NotNullIfNotNull(nameof(self))] this IReadOnlyDictionary<TKey, TValue>? self)
            => self ?? EmptyDictionary<TKey, TValue>.Value;

        /// <summary>
        /// Holds one empty dictionary for each pair of TKey and TValue, shared by the
        /// IReadOnlyDictionary and IDictionary overloads when they get null.
        /// </summary>
        private static class EmptyDictionary<TKey, TValue>
        {
            /// <summary>
            /// Like the empty set, this instance stays empty: writing to it through the IDictionary
            /// indexer or Add throws NotSupportedException instead of changing what other callers
            /// get.
            /// </summary>
            public static readonly ImmutableDictionary<TKey, TValue> Value = ImmutableDictionary<TKey, TValue>.Empty;
        }

        /// <inheritdoc cref="Array.Empty{T}"/>
        public static ICollection<T> EmptyIfNull<T>([NotNullIfNotNull(nameof(self))] this ICollection<T>? self)
            => self ?? Array.Empty<T>();

        /// <inheritdoc cref="Array.Empty{T}"/>
        public static IList<T> EmptyIfNull<T>([NotNullIfNotNull(nameof(self))] this IList<T>? self)
            => self ?? Array.Empty<T>();

        /// <inheritdoc cref="ImmutableHashSet{T}.Empty"/>
        public static ISet<T> EmptyIfNull<T>([NotNullIfNotNull(nameof(self))] this ISet<T>? self)
           => self ?? EmptySet<T>.Value;

        /// <inheritdoc cref="ImmutableDictionary{TKey, TValue}.Empty"/>
        public static IDictionary<TKey, TValue> EmptyIfNull<TKey, TValue>([NotNullIfNotNull(nameof(self))] this IDictionary<TKey, TValue>? self)
            => self ?? EmptyDictionary<TKey, TValue>.Value;

        /// <inheritdoc cref="Array.Empty{T}"/>
        public static T[] EmptyIfNull<T>([NotNullIfNotNull(nameof(self))] this T[]? self)
            => self ?? Array.Empty<T>();

        /// <inheritdoc cref="List{T}()"/>
        public static List<T> EmptyIfNull<T>([NotNullIfNotNull(nameof(self))] this List<T>? self)
            => self ?? new List<T>();

        /// <inheritdoc cref="HashSet{T}()"/>
        public static HashSet<T> EmptyIfNull<T>([NotNullIfNotNull(nameof(self))] this HashSet<T>? self)
            => self ?? new HashSet<T>();

        /// <inheritdoc cref="Dictionary{TKey, TValue}()"/>
        public static Dictionary<TKey, TValue> EmptyIfNull<TKey, TValue>([NotNullIfNotNull(nameof(self))] this Dictionary<TKey, TValue>? self)
            => self ?? new Dictionary<TKey, TValue>(0);

        /// <summary>
        /// Filters the enumerable to contain only non-null items.
        /// </summary>
        public static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T?> self) where T : class
            => self.Where(x => x is not null)!;

        /// <summary>
        /// Filters the enumerable to contain only non-null items.
        /// </summary>
        public static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T?> self) where T : struct
            => self.Where(x => x.HasValue).Select(x => x!.Value);

        /// <summary>
        /// Filters the enumerable to contain only null items.
        /// </summary>
        public static IEnumerable<T?> WhereNull<T>(this IEnumerable<T?> self) where T : class
            => self.Where(x => x is null);

        /// <summary>
        /// Filters the enumerable to contain only null items.
        /// </summary>
        public static IEnumerable<T?> WhereNull<T>(this IEnumerable<T?> self) where T : struct
            => self.Where(x => !x.HasValue);
    }
}
