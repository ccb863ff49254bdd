namespace Zenvolin.VRC.OSCLink.Shared;

/// <summary>
/// Various constants used throughout the codebase.
/// </summary>
public static class SharedConstants
{
    /// <summary>
    /// static readonly rather than const, so other assemblies read the value at run time instead of
    /// compiling it in.
    /// </summary>
    public static readonly int ApiVersion = 3;

    /// <summary>
    /// The lowest Unity Tools version that is accepted by the server.
    /// </summary>
    public static readonly Version UnityToolsVersion = Version.Parse("1.1");

    /// <summary>
    /// The lowest menu descriptor version that is supported by the consumer.
    /// </summary>
    public static readonly Version MenuDescriptorVersion = Version.Parse("1.1");
}
