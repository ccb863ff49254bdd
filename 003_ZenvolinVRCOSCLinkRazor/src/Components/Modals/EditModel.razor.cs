/*
 * Creates a model of type T from the injected service provider when the component initialises and
 * renders it in an EditForm, passing it to ChildContent. On disposal the model is disposed if it
 * implements IDisposable, and the reference is dropped.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Zenvolin.DependencyInjection.Extensions;

namespace Zenvolin.VRC.OSCLink.Razor.Components.Modals;

public partial class EditModel<T> : ComponentBase, IDisposable
{
    private T? model;

    [Parameter]
    public RenderFragment<T>? ChildContent { get; set; }

    [Inject]
    private IServiceProvider? Services { get; set; }

    protected override void OnInitialized()
    {
        model = Services!.Create<T>();
    }

    public void Dispose()
    {
        if (model is IDisposable d)
            d.Dispose();
        model = default;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<EditForm>(0);
        builder.AddComponentParameter(1, "Model", model);
        builder.AddComponentParameter(2, "ChildContent",
            (RenderFragment<EditContext>)(_ => content => content.AddContent(3, ChildContent?.Invoke(model!))));
        builder.CloseComponent();
    }
}
