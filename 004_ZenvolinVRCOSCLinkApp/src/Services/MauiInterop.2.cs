using System.Runtime.CompilerServices;
using Zenvolin.DependencyInjection.Extensions.Attributes;

namespace Zenvolin.VRC.OSCLink.App.Services;

// The interop handles initialization between the Maui and Blazor services.
[Scoped]
public class MauiInterop
{
    /// <summary>
    /// Volatile because readers may await this source from other threads while Initialize replaces
    /// it.
    /// </summary>
    private volatile TaskCompletionSource<MauiInterop> ready = new();
    private Window currentWindow;
    private Action? initializeHandler;

    public TaskAwaiter<MauiInterop> GetAwaiter()
        => this.ready.Task.GetAwaiter();

    public IServiceProvider BlazorServices { get; private set; }
    public IServiceProvider MauiServices { get; private set; }

    /// <summary>
    /// Initialize using the given services
    /// </summary>
    public void Initialize(IServiceProvider blazorServices)
    {
        // Early awaiters keep the first source; only a repeat call needs a fresh one, as a
        // completed source cannot be completed again.
        if (ready.Task.IsCompleted)
        {
            ready = new TaskCompletionSource<MauiInterop>();
        }
        // On the first initialization the MAUI services come from the newest window's handler.
        else
        {
            currentWindow = Application.Current!.Windows[^1];
            MauiServices = currentWindow.Handler!.GetServiceProvider();
        }

        BlazorServices = blazorServices;

        // Delegate to MauiServices so it is notified as well
        MauiServices.GetRequiredService<MauiInterop>().InitializeFromBlazor(MauiServices, BlazorServices);

        ready.SetResult(this);
        initializeHandler?.Invoke();
    }

    public void InitializeFromBlazor(IServiceProvider mauiServices, IServiceProvider blazorServices)
    {
        // A completed source cannot be completed again, so a new one is made before SetResult.
        if (ready.Task.IsCompleted)
        {
            ready = new TaskCompletionSource<MauiInterop>();
        }

        MauiServices = mauiServices;
        BlazorServices = blazorServices;
        ready.SetResult(this);
        initializeHandler?.Invoke();
    }


    public event Action Initialized
    {
        add
        {
            initializeHandler += value;

            // Late subscribers run at once, since the Initialized event has already fired for
            // them.
            if (ready.Task.IsCompletedSuccessfully)
                value();
        }
        remove => initializeHandler -= value;
    }
}
