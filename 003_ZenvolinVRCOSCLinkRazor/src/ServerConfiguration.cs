/*
 * Record holding a single server address that every initializer must set.
 */
namespace Zenvolin.VRC.OSCLink.Razor
{
    public record ServerConfiguration
    {
        public required string ServerAddress { get; set; }
    }
}
