/*
 * Immutable configuration whose download page address must be set when the object is created.
 */
namespace Mimebex.XllExpress.Module.Updates.Contracts;

public sealed class UpdateConfiguration : IUpdateConfiguration
{
    public required string DownloadPageUrl { get; init; }
}
