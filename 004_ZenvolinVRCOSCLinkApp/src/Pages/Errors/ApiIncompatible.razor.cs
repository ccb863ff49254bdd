/*
 * Renders a fixed error page at /error/api-incompatible: one red alert whose whole text links to
 * the update page, telling the user this app version no longer supports the current API.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Zenvolin.VRC.OSCLink.App.Pages.Errors;

[Route("/error/api-incompatible")]
public class ApiIncompatible : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0,
            "<div class=\"alert alert-danger m-4\">" +
            "<a class=\"alert-link\" href=\"update\"><i class=\"oi oi-external-link\"></i>\n\n" +
            "        This version of the app is outdated and no longer supports the current version of the API!\n\n" +
            "        Please download the latest update.\n" +
            "    </a></div>");
    }
}
