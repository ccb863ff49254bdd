using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Zenvolin.Utilities
{
    /// <summary>
    /// Extension methods for <see cref="IDictionary{TKey, TValue}"/> with <typeparamref name="TKey"/> being <see cref="object"/> and <typeparamref name="TValue"/> being <see cref="object"/>.
    /// </summary>
    public static class PropertiesDictionaryExtensions
    {
        /// <inheritdoc cref="Get{T}(IDictionary{object, object}, object)" />
        public static T Get<T>(this IDictionary<object, object> dict)
            => Get<T>(dict, typeof(T));

        /// <inheritdoc cref="Get{T}(IDictionary{object, object}, object, T)" />
        public static T Get<T>(this IDictionary<object, object> dict, T replacement)
            => Get<T>(dict, typeof(T), replacement);

        /// <inheritdoc cref="Get{T}(IDictionary{object, object}, object, Func{T})" />
        /// <remarks><paramref name="replacementFactory"/> is only evaluated when the item can not be retrieved.</remarks>
        public static T Get<T>(this IDictionary<object, object> dict, Func<T> replacementFactory)
            => Get<T>(dict, typeof(T), replacementFactory);

        /// <inheritdoc cref="GetOptional{T}(IDictionary{object, object}, object)"/>
        public static T? GetOptional<T>(this IDictionary<object, object> dict)
            => GetOptional<T>(dict, typeof(T));

        /// <summary>
        /// Returns the value of the specified <paramref name="key"/>.
        /// </summary>
        /// <typeparam name="T">Type of the resolved value.</typeparam>
        public static T Get<T>(this IDictionary<object, object> dict, object key) => (T)dict[key];

        /// <summary>
        /// Returns the value of the specified <paramref name="key"/>, falling back to <paramref name="replacement"/>.
        /// </summary>
        /// <typeparam name="T">Type of the resolved value.</typeparam>
        public static T Get<T>(this IDictionary<object, object> dict, object key, T replacement)
        {
            if (dict.TryGetValue(key, out var value))
                return (T)value;

            dict.Set(key, replacement);
            return replacement;
        }

        /// <summary>
        /// Returns the value of the specified <paramref name="key"/>, falling back to the value indicated by <paramref name="replacementFactory"/> passed as the <paramref name="replacementFactory"/> parameter.
        /// </summary>
        /// <typeparam name="T">Type of the resolved value.</typeparam>
        /// <remarks><paramref name="replacementFactory"/> is only evaluated when the item can not be retrieved.</remarks>
        public static T Get<T>(this IDictionary<object, object> dict, object key, Func<T> replacementFactory)
        {
            if (dict.TryGetValue(key, out var value))
                return (T)value;

            var replacement = replacementFactory();
            dict.Set(key, replacement);
            return replacement;
        }

        /// <summary>
        /// Returns the value of the specified <paramref name="key"/>, or <see langword="null"/> if not found.
        /// </summary>
        /// <typeparam name="T">Type of the resolved value.</typeparam>
        public static T? GetOptional<T>(this IDictionary<object, object> dict, object key)
        {
            if (dict.TryGetValue(key, out var value))
                return (T)value;

            return default;
        }

        /// <summary>
        /// Determines whether the dictionary contains an item with the type <typeparamref name="T"/>.
        /// </summary>
        /// <typeparam name="T">The type of item to lookup.</typeparam>
        /// <returns><see langword="true"/> if the dictionary contains an item with the type <typeparamref name="T"/>, otherwise <see langword="false"/>.</returns>
        public static bool Contains<T>(this IDictionary<object, object> dict) => dict.ContainsKey(typeof(T));

        /// <inheritdoc cref="Set{T}(IDictionary{object, object}, object, T)"/>
        public static void Set<T>(this IDictionary<object, object> dict, T value) => dict.Set(typeof(T), value);

        /// <summary>
        /// Sets or overrides a value in the dictionary.
        /// </summary>
        public static void Set<T>(this IDictionary<object, object> dict, object key, T value) => dict[key] = value!;

        /// <inheritdoc cref="Get{T}(IDictionary{object, object}, object, Func{T})" />
        /// <remarks>Lazy-initializes the item if not found by calling <see cref="Activator.CreateInstance{T}()"/>.</remarks>
        public static T Lazy<
#if NET5_0_OR_GREATER
            [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicConstructors)]
#endif
        T>(this IDictionary<object, object> dict)
            => dict.Get(Activator.CreateInstance<T>);
    }
}
