/*
 * Links the MAUI and Blazor dependency-injection containers. An instance given the Blazor provider
 * through Initialize finds the MAUI provider through the newest window's handler. It then passes
 * both providers to the MAUI-side instance through InitializeFromBlazor. Each side completes its
 * readiness source, so callers can await the object itself until both providers are set.
 * Initialized handlers run on every later initialization.
 */
using System.Runtime.CompilerServices;
using Microsoft.Extensions.DependencyInjection;
using Zenvolin.DependencyInjection.Extensions.Attributes;

namespace Zenvolin.VRC.OSCLink.App.Services;

[Scoped]
public class MauiInterop
{
    private volatile TaskCompletionSource<MauiInterop> ready = new();
    private Window currentWindow;
    private Action? initializeHandler;

    public IServiceProvider? BlazorServices { get; private set; }
    public IServiceProvider? MauiServices { get; private set; }

    public TaskAwaiter<MauiInterop> GetAwaiter() => ready.Task.GetAwaiter();

    /// <summary>
    ///     Stores BlazorServices and completes the awaitable readiness task
    /// </summary>
    public void Initialize(IServiceProvider blazorServices) {
        // Early awaiters keep the first source; only a repeat call needs a fresh one, as a
        // completed source cannot be completed again.
        if(ready.Task.IsCompleted)
            ready = new TaskCompletionSource<MauiInterop>();
        else {
            // Takes the most recently added window as the host, so Application.Current and that
            // window's handler must already be non-null.
            currentWindow = Application.Current!.Windows[^1];
            MauiServices = currentWindow.Handler!.GetServiceProvider();
        }

        BlazorServices = blazorServices;
        // The MAUI container may hold a different instance. On a repeat call this reuses the MAUI
        // provider from the first call.
        MauiServices.GetRequiredService<MauiInterop>().InitializeFromBlazor(MauiServices, BlazorServices);
        ready.SetResult(this);
        initializeHandler?.Invoke();
    }

    public void InitializeFromBlazor(IServiceProvider mauiServices, IServiceProvider blazorServices) {
        if(ready.Task.IsCompleted)
            ready = new TaskCompletionSource<MauiInterop>();
        MauiServices = mauiServices;
        BlazorServices = blazorServices;
        ready.SetResult(this);
        initializeHandler?.Invoke();
    }

    public event Action? Initialized {
        add {
            // A late subscriber is called once at once for a past initialization and is also kept
            // for later ones.
            if(ready.Task.IsCompletedSuccessfully)
                value.Invoke();
            initializeHandler += value;
        }
        remove => initializeHandler -= value;
    }
}
