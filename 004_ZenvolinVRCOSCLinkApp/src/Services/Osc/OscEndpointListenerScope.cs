/*
 * Sets whether a listener hears only its address or descendants too.
 */
namespace Zenvolin.VRC.OSCLink.App.Services.Osc;

public enum OscEndpointListenerScope
{
    Node,
    Tree,
}
