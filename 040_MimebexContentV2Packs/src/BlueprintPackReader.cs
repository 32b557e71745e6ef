using System.Reflection;
using Mimebex.Excel.Blueprints.Core;
using Mimebex.PO.Web.Api.Contracts.Common;
using Mimebex.PO.Web.Module.Blueprints.Contracts.V2;

namespace Mimebex.Content.V2.Packs;

/// <summary>
/// Reads "&lt;prefix&gt;.pack.gz" and "&lt;prefix&gt;.docs.gz" from the assembly's embedded
/// resources: the Blueprints counterpart of <see cref="LambdaPackReader"/>.
/// </summary>
public sealed class BlueprintPackReader
{
    private readonly Lazy<(BlueprintSnapshotPackageResponse Snapshot, IReadOnlyDictionary<string, string> Docs)> _loaded;

    public BlueprintPackReader(Assembly assembly, string resourcePrefix)
    {
        ArgumentNullException.ThrowIfNull(assembly);
        ArgumentException.ThrowIfNullOrWhiteSpace(resourcePrefix);
        Assembly = assembly;
        ResourcePrefix = resourcePrefix;
        // Both resources are decoded once, on the first Load or provider use.
        _loaded = new(Read);
    }

    public Assembly Assembly { get; }
    public string ResourcePrefix { get; }
    public string PackResourceName => ResourcePrefix + ".pack.gz";
    public string DocsResourceName => ResourcePrefix + ".docs.gz";

    public BlueprintSnapshotPackageResponse Load() => _loaded.Value.Snapshot;

    public InMemoryBlueprintProvider Provider()
        => new(() =>
        {
            var (package, docs) = _loaded.Value;
            // Docs are keyed by prose Id; a missing key gives empty markdown.
            return [.. package.Blueprints.Select(b => BlueprintPackMapping.ToItem(b, docs.GetValueOrDefault(b.Prose.Id, "")))];
        });

    private (BlueprintSnapshotPackageResponse Snapshot, IReadOnlyDictionary<string, string> Docs) Read()
    {
        var package = GzipPackageResource.Load<PackedContentPackage>(Assembly, PackResourceName);
        var docs = GzipPackageResource.Load<Dictionary<string, string>>(Assembly, DocsResourceName);
        return (ContentPackShapes.Blueprints.Assemble(package, docs), docs);
    }
}
