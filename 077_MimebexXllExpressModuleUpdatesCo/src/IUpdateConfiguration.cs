/*
 * Exposes the download page address as a read-only setting for update code.
 */
namespace Mimebex.XllExpress.Module.Updates.Contracts;

public interface IUpdateConfiguration
{
    string DownloadPageUrl { get; }
}
