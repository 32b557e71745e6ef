/*
 * Record with value equality describing one update; Version must be set, while the other fields
 * may stay null.
 */
namespace Mimebex.XllExpress.Module.Updates.Contracts;

public sealed record UpdateInfo
{
    public required string Version { get; init; }
    public DateTimeOffset? PublishedAt { get; init; }
    public string? DownloadUrl { get; init; }
    public string? ReleaseNotesUrl { get; init; }
    public string? Channel { get; init; }
}
