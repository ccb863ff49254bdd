/*
 * Reaches the IJSRuntime behind a rendered ElementReference by reading the non-public JSRuntime
 * property of its WebElementReferenceContext through reflection; the PropertyInfo is looked up
 * once and cached in a static field.
 */
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.RenderTree;
using Microsoft.JSInterop;

namespace Zenvolin.VRC.OSCLink.Razor.Extensions;

public static class ElementReferenceExtensions
{
    private static readonly PropertyInfo JsRuntimeProp = typeof(WebElementReferenceContext)
        .GetProperty("JSRuntime", BindingFlags.Instance | BindingFlags.NonPublic)!;
    
    /// <summary>Gets <see cref="IJSRuntime"/> by reflection</summary>
    /// <exception cref="InvalidOperationException"/>
    public static IJSRuntime GetJSRuntime(this ElementReference element)
    {
        // Context is null for a default ElementReference that was never captured by rendering, so
        // such a reference also ends in this throw.
        if (element.Context is not WebElementReferenceContext weContext)
            throw new InvalidOperationException("ElementReference has not been configured correctly.");
        
        return (IJSRuntime)JsRuntimeProp.GetValue(weContext)!;
    }
}
