/*
 * Renders a component type to a static HTML string through HtmlRenderer, either with no parameters
 * or with parameters given as a name-to-value dictionary.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Zenvolin.DependencyInjection.Extensions.Attributes;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Zenvolin.VRC.OSCLink.Razor.Services;

[Scoped]
public class BlazorRenderer(HtmlRenderer razor)
{
    public Task<string> RenderComponent<T>()
        where T : IComponent
        => RenderComponent<T>(ParameterView.Empty);
    
    public Task<string> RenderComponent<T>(Dictionary<string, object?> dictionary)
        where T : IComponent
        => RenderComponent<T>(ParameterView.FromDictionary(dictionary));

    Task<string> RenderComponent<T>(ParameterView parameters)
        where T : IComponent
        => razor.Dispatcher.InvokeAsync(async () =>
        {
            var html = await razor.RenderComponentAsync<T>(parameters);
            return html.ToHtmlString();
        });
}
