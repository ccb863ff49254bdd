/*
 * Exposes the app's environment name from a shared constant, as a singleton registered under its
 * interfaces.
 */
using Zenvolin.DependencyInjection.Extensions.Attributes;
using Zenvolin.VRC.OSCLink.App.Common;
using Zenvolin.VRC.OSCLink.Shared;

namespace Zenvolin.VRC.OSCLink.App.Services;

[Singleton(AsInterfaces = true)]
internal class AppEnvironment : IEnvironment
{
    public string EnvironmentName => Common.Constants.Environment;
}
