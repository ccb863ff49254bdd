namespace Zenvolin.VRC.OSCLink.Api;

/// <summary> A basic client for making API calls. </summary>
public abstract class BaseApiClient : IDisposable
{
    protected BaseApiClient(HttpClient http)
    {
        Http = http;
    }

    protected HttpClient Http { get; }

    /// <summary>
    /// Disposing the client also disposes the HttpClient passed in, so that instance should not be
    /// shared.
    /// </summary>
    public void Dispose()
    {
        Http.Dispose();
        GC.SuppressFinalize(this);
    }
}
