/*
 * Holds the modals open in this scope. Show adds a context and removes it once its task ends in
 * any way, raising Updated both times.
 */
#nullable enable
using Zenvolin.DependencyInjection.Extensions.Attributes;

namespace Zenvolin.VRC.OSCLink.Razor.Services.Modals;

[Scoped]
public class ModalService
{
    public readonly List<ModalContext> Modals = new();
    
    public event Action? Updated;

    public void Show(ModalModel model)
    {
        var context = new ModalContext(model);
        Modals.Add(context);
        context.Task.ContinueWith(_ =>
        {
            Modals.Remove(context);
            Updated?.Invoke();
        });
        Updated?.Invoke();
    }
}
