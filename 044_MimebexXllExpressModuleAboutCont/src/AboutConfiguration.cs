/*
 * Sealed implementation whose five string properties must all be set in the object initializer and
 * cannot be changed afterwards.
 */
namespace Mimebex.XllExpress.Module.About.Contracts;

public sealed class AboutConfiguration : IAboutConfiguration
{
    public required string ProductName { get; init; }
    public required string Description { get; init; }
    public required string Version { get; init; }
    public required string WebsiteUrl { get; init; }
    public required string Copyright { get; init; }
}
