/*
 * Carries an HTTP failure plus an optional payload as an HttpRequestException, so handlers of that
 * base type also catch it. The generic subclass exposes the same stored payload typed as T, and
 * CreateAsync builds one by reading the response body as JSON.
 */
using System.Net;
using System.Net.Http.Json;

namespace Zenvolin.VRC.OSCLink.Api;

public class ApiException : HttpRequestException
{
    public ApiException(
            HttpStatusCode? statusCode,
            string? message)
        : base(message, null, statusCode)
    {
    }

    public ApiException(object content)
    {
        Content = content;
    }

    public ApiException(object content, string? message)
        : base(message)
    {
        Content = content;
    }

    public ApiException(object content, string? message, Exception inner)
        : base(message, inner)
    {
        Content = content;
    }

    public ApiException(object content, string? message, Exception inner, HttpStatusCode? statusCode)
        : base(message, inner, statusCode)
    {
        Content = content;

    }

    /// <summary>
    /// Stores the response itself as Content, and the message joins status and reason, e.g.
    /// "NotFound - Not Found".
    /// </summary>
    public ApiException(HttpResponseMessage response) : this(response, $"{response.StatusCode} - {response.ReasonPhrase}", null, response.StatusCode) { }

    public object? Content { get; }

    public static async Task<ApiException<T>> CreateAsync<T>(
        HttpResponseMessage response,
        CancellationToken cancellationToken = default)
    {
        // Stays default if the body is empty or not valid JSON for T, because the catch below
        // swallows every read failure.
        T? data = default;

        try
        {
            data = await response.Content.ReadFromJsonAsync<T>(cancellationToken);
        }
        catch (Exception)
        {
            // Ignore
        }

        // Here the message is the reason phrase alone, without the status code.
        return new ApiException<T>(data!, response.ReasonPhrase, null, response.StatusCode);
    }
}

public class ApiException<T> : ApiException
{
    public ApiException(T content) : base(content) { }
    public ApiException(T content, string message) : base(content, message) { }
    public ApiException(T content, string message, Exception inner) : base(content, message, inner) { }
    public ApiException(T content, string message, Exception inner, HttpStatusCode? statusCode)
        : base(content, message, inner, statusCode) { }

    public new T Content => (T)base.Content!;
}
