/*
 * Read-only contract of five string values, so code that holds only this interface cannot assign
 * them.
 */
namespace Mimebex.XllExpress.Module.About.Contracts;

public interface IAboutConfiguration
{
    string ProductName { get; }
    string Description { get; }
    string Version { get; }
    string WebsiteUrl { get; }
    string Copyright { get; }
}
