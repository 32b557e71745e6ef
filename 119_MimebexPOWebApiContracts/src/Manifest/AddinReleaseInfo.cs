/*
 * One published add-in release: version, publish time and download link, plus optional notes link
 * and channel.
 */
namespace Mimebex.PO.Web.Api.Contracts.Manifest;

public sealed record AddinReleaseInfo
{
    public required string Version { get; init; }

    public required DateTimeOffset PublishedAt { get; init; }

    public required string DownloadUrl { get; init; }

    public string? ReleaseNotesUrl { get; init; }

    public string? Channel { get; init; }
}
