/*
 * Defines a cancellable asynchronous lookup of the latest update, whose result may be null.
 */
namespace Mimebex.XllExpress.Module.Updates.Contracts;

public interface IUpdateManifestSource
{
    Task<UpdateInfo?> GetLatestAsync(CancellationToken ct = default);
}
