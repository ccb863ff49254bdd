using Microsoft.AspNetCore.Components;
using System.Diagnostics.CodeAnalysis;
using System.Web;

using static Zenvolin.Utilities.StringExtensions;
using static Zenvolin.Utilities.Converter;

namespace Zenvolin.VRC.OSCLink.Razor.Extensions;

public static class NavManagerExtensions
{
    extension(NavigationManager nav)
    {
        /// <summary>Gets whether the current URI path matches the provided path.</summary>
        public bool IsFullMatch(string href, bool ignoreCase = false)
        {
            // Resolves relative hrefs against the base URI and keeps only the path. Query and
            // fragment are never compared.
            href = nav.ToAbsoluteUri(href).AbsolutePath;
            var comparison = ignoreCase
                ? StringComparison.OrdinalIgnoreCase
                : StringComparison.Ordinal;
            var resolvedUri = new Uri(nav.Uri);
            return resolvedUri.AbsolutePath.Equals(href, comparison);
        }

        public bool IsPrefixMatch(string href, bool ignoreCase = false)
        {
            href = nav.ToAbsoluteUri(href).AbsolutePath;
            var comparison = ignoreCase
                ? StringComparison.OrdinalIgnoreCase
                : StringComparison.Ordinal;
            var resolvedUri = new Uri(nav.Uri);
            // This is a plain string prefix test, so "/a" also matches "/ab".
            return resolvedUri.AbsolutePath.StartsWith(href, comparison);
        }

        /// <summary>Gets the current URI with the string formatted value of the query parameter applied.</summary>
        /// <remarks>If the current URI doesn't have the query parameter, it will be added.</remarks>
        public string GetUriWithQueryParam<T>(string key, T? value)
        {
            // For non-string types, a blank serialized value becomes null, which removes the
            // parameter instead of writing an empty one.
            string? serializedValue = Zenvolin.Utilities.Converter.ToString(value);
            if (typeof(T) != typeof(string))
                serializedValue = serializedValue.NullIfWhitespace();

            return nav.GetUriWithQueryParameter(key, serializedValue);
        }

        /// <summary>Tries to get the value of a query parameter if the parameter exists.</summary>
        /// <param name="key">The query parameter to get.</param>
        /// <param name="value">The query parameter value as an object of <typeparamref name="T"/></param>
        /// <returns>Whether the query parameter was found.</returns>
        public bool TryGetQueryParam<T>(string key, [MaybeNullWhen(false)] out T value)
        {
            var resolvedUri = new Uri(nav.Uri);
            var queryParams = HttpUtility.ParseQueryString(resolvedUri.Query);
            string? serializedValue = queryParams[key];

            // A string parameter that is present but empty still counts as found; other types need
            // non-whitespace text.
            if (typeof(T) == typeof(string))
            {
                value = (T)(object)serializedValue!;
                return serializedValue is not null;
            }

            // FromString is only called on non-blank text. Whether a parse failure throws depends
            // on the converter.
            bool exists = !serializedValue.IsNullOrWhiteSpace();
            value = exists
                ? FromString<T>(serializedValue)
                : default!;
            return exists;
        }

        /// <summary>Gets the value of a query parameter.</summary>
        /// <param name="key">The query parameter to get.</param>
        /// <param name="fallback">The value to return if the query parameter was not found.</param>
        /// <returns>The query parameter value as an object of <typeparamref name="T"/></returns>
        [return: NotNullIfNotNull(nameof(fallback))]
        public T? GetQueryParam<T>(string key, T? fallback = default) =>
            nav.TryGetQueryParam(key, out T? value)
                ? value ?? fallback
                : fallback;

        /// <summary>Sets the value of a query parameter. This will attempt to navigate to the intercepted URI.</summary>
        /// <remarks>If the provided key hasn't been assigned a value, it will be added with <paramref name="value"/>.</remarks>
        /// <param name="key">The query parameter to set.</param>
        /// <param name="value">
        /// The serialized query parameter value as an object of <typeparamref name="T"/>. <br />
        /// This will be serialized with <see cref="Zenvolin.Utilities.Converter.ToString{T}(T, System.Globalization.CultureInfo)"/>.
        /// </param>
        /// <param name="forceLoad">
        /// <see langword="true"/>: Forces the entire page to be reloaded. <br />
        /// <see langword="false"/>: Allows the client side router to trigger a partial page update for the new requested URI.
        /// </param>
        /// <param name="replace">If <see langword="true"/>, replaces the current URI instead of adding a new item into the navigation history.</param>
        public void SetQueryParam<T>(string key, T? value, bool forceLoad = false, bool replace = false)
        {
            // The href is also written to the console on every call.
            var href = nav.GetUriWithQueryParam(key, value);
            nav.NavigateTo(href, forceLoad, replace);
            Console.WriteLine(href);
        }

        // A null value makes GetUriWithQueryParameter drop the key.
        public void RemoveQueryParam(string key, bool forceLoad = false, bool replace = false) =>
            nav.SetQueryParam<string?>(key, null, forceLoad, replace);
    }
}
