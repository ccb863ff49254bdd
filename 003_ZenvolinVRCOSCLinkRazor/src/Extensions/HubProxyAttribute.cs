/*
 * Two empty marker attributes, allowed only on methods, that tag the client-registration and
 * server-proxy entry points.
 */
namespace Zenvolin.VRC.OSCLink.Razor.Extensions;

[AttributeUsage(AttributeTargets.Method)]
public sealed class HubClientProxyAttribute : Attribute
{ }

[AttributeUsage(AttributeTargets.Method)]
public sealed class HubServerProxyAttribute : Attribute
{ }
