namespace Zenvolin.VRC.OSCLink.Shared;

/// <summary>
/// Represents a system environment.
/// </summary>
public interface IEnvironment
{
    /// <summary>
    /// Name of the environment; this contract places no rule on its value.
    /// </summary>
    string EnvironmentName { get; }
}
