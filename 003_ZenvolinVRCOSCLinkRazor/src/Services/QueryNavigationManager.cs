/*
 * Keeps a parsed copy of the current URI's query string in step with NavigationManager. Set
 * rewrites one key and navigates to the new URI, recording it in navigations so the
 * LocationChanged that follows is treated as self-caused and raises no QueryChanged. Navigations
 * from elsewhere re-parse the query and raise QueryChanged only when the query text changed.
 * Dispose unhooks the LocationChanged handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Web;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Zenvolin.DependencyInjection.Extensions.Attributes;
using Zenvolin.Utilities;

namespace Zenvolin.VRC.OSCLink.Razor.Services;

/// <summary>
/// Makes interacting with the query part of the URI easier.
/// </summary>
[Scoped]
public class QueryNavigationManager : IDisposable
{
	private readonly NavigationManager nav;
	private readonly System.Threading.Lock syncRoot = new();
	private readonly HashSet<string> navigations = [];

	private string query;
	private NameValueCollection queryValues;

	public QueryNavigationManager(NavigationManager nav)
	{
		this.nav = nav;
		query = GetQuery(nav.Uri);
		queryValues = ParseQuery(query);
		nav.LocationChanged += OnLocationChanged;
	}

	public event Action<EventArgs>? QueryChanged;

	/// <summary>
	/// For struct types, this overload returns null instead of default(T) when the key is absent.
	/// </summary>
	public T? Get<T>(string key) where T : struct => Get<T?>(key);

	[return: NotNullIfNotNull(nameof(fallback))]
	public T? Get<T>(string key, T? fallback = default)
	{
		TryGet<T>(key, out var result);
		return result ?? fallback;
	}

	public bool TryGet<T>(string key, out T? result)
	{
		string? str;
		lock (syncRoot)
			str = Get(key);

		result = default;
		if (str == null)
			return false;

		result = Converter.FromString<T>(str);
		return true;
	}

	public string? Get(string key)
	{
		lock (syncRoot)
			return queryValues.Get(key);
	}

	public void Set<T>(string key, T value, NavigationOptions options = default)
	{
		Set(key, Converter.ToString(value), options);
	}

	public void Set(string key, string? value, NavigationOptions options = default)
	{
		lock (syncRoot)
		{
			// A null value removes the key, which is how Remove works.
			if (value == null)
				queryValues.Remove(key);
			else
				queryValues.Set(key, value);

			var newQuery = queryValues.ToString() ?? "";
			// If the rebuilt query text is unchanged, no navigation happens, so setting a key to
			// its current value is a no-op.
			if (query == newQuery)
				return;

			var builder = new UriBuilder(nav.Uri) { Query = newQuery };
			var uri = builder.Uri.AbsoluteUri;
			// The URI is recorded before NavigateTo so that the LocationChanged handler can match
			// and discard it.
			navigations.Add(uri);
			nav.NavigateTo(uri, options);
			Console.WriteLine($"Set {key} {value} {query} {newQuery} {query == newQuery} {uri}");
			query = newQuery;
		}
	}

	public void Remove(string key, NavigationOptions options = default)
	{
		Set(key, null, options);
	}

	private void OnLocationChanged(object? sender, LocationChangedEventArgs e)
	{
		Console.WriteLine(e.Location);
		if (navigations.Remove(e.Location))
		{
			return;
		}

		lock (syncRoot)
		{
			var query = GetQuery(e.Location);
			// Only the query text is compared, so a navigation that changes only the path raises
			// no QueryChanged.
			if (this.query == query)
				return;

			this.query = query;
			queryValues = ParseQuery(this.query);

			Console.WriteLine("QueryChanged " + e.Location);
			QueryChanged?.Invoke(EventArgs.Empty);
		}
	}

	public void Dispose()
	{
		nav.LocationChanged -= OnLocationChanged;
	}

	/// <summary>
	/// The leading '?' is trimmed so the stored text matches queryValues.ToString(), which Set
	/// compares against.
	/// </summary>
	private static string GetQuery(string uri) => new Uri(uri).Query.TrimStart('?');
	private static NameValueCollection ParseUri(string uri) => ParseQuery(GetQuery(uri));
	private static NameValueCollection ParseQuery(string query) => HttpUtility.ParseQueryString(query);
}
