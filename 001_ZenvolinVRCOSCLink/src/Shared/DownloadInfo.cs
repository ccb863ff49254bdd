/*
 * Holds metadata about a downloadable asset: Url must be set on creation, while name, size,
 * timestamp, version and build may be absent.
 */
using System.Diagnostics.CodeAnalysis;

namespace Zenvolin.VRC.OSCLink.Shared;

/// <summary>
/// Metadata about a downloadable asset.
/// </summary>
public record DownloadInfo
{
    /// <summary>
    /// A true value tells nullable analysis that Name, Size and Timestamp are non-null.
    /// </summary>
    [MemberNotNullWhen(true, nameof(Name), nameof(Size), nameof(Timestamp))]
    public required bool Exists { get; set; }

    public required string Url { get; set; }

    public required string? Name { get; set; }

    public required long? Size { get; set; }

    // ReSharper disable once UnusedAutoPropertyAccessor.Global
    public DateTimeOffset? Timestamp { get; set; }

    public Version? Version { get; set; }

    public string? Build { get; set; }
}
