/*
 * Publishes the API version and the Unity tools and menu descriptor versions as shared read-only
 * values.
 */
using System;

namespace Zenvolin.VRC.OSCLink.Shared;
public static class SharedConstants
{
    public static readonly int ApiVersion = 3;
    public static readonly Version UnityToolsVersion = Version.Parse("1.1");
    public static readonly Version MenuDescriptorVersion = Version.Parse("1.1");
}
