namespace Zenvolin.VRC.OSCLink.Shared;

/// <summary>
/// Defines basic environment information.
/// </summary>
public interface IEnvironment
{
    /// <summary>
    /// The name of the environment. Ex 'Development', 'Production', etc..
    /// </summary>
    string EnvironmentName { get; }
}
