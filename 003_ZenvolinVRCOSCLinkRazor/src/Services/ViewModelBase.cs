/*
 * Base for view models, exposing PropertyChanged and StateHasChanged as subscribable events.
 * SetField assigns a backing field and reports only real changes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Zenvolin.Utilities;

namespace Zenvolin.VRC.OSCLink.Razor.Services;

public abstract class ViewModelBase
{
    private readonly PrivateEvent<PropertyChangedEventHandler> propertyChanged = new();

    public Event<PropertyChangedEventHandler> PropertyChanged => propertyChanged.Event;

    public IDisposable SubscribePropertyChanged(string property, Action handler)
    {
        // Runs handler only for notifications whose PropertyName exactly equals property.
        return PropertyChanged.Subscribe(
            (_, args) =>
            {
                if (args.PropertyName == property)
                {
                    handler();
                }
            }
        );
    }

    private readonly PrivateEvent<Action> stateHasChanged = new();

    public Event<Action> StateHasChanged => stateHasChanged.Event;

    protected virtual void OnStateHasChanged()
    {
        // Does nothing when no handler is subscribed.
        stateHasChanged.Value?.Invoke();
    }

    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        propertyChanged.Value?.Invoke(this, new(propertyName));
    }

    protected bool SetField<T>(
        ref T field,
        T value,
        [CallerMemberName] string? propertyName = null
    )
    {
        // The field is always assigned, even when equal. The event fires only when the default
        // comparer sees a difference, so setting 3 over 3 returns false with no notification.
        var oldValue = field;
        field = value;

        if (EqualityComparer<T>.Default.Equals(oldValue, value))
        {
            return false;
        }

        OnPropertyChanged(propertyName);
        return true;
    }
}
