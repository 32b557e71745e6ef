/*
 * Reads a lambda package from two gzip resources in an assembly, both named from one prefix. The
 * reading happens once, on first use, and is shared. Load returns the assembled snapshot package.
 * Provider wraps the same data in an InMemoryLambdaProvider, whose items also carry the markdown
 * docs looked up by prose Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Mimebex.Excel.Lambdas.Core;
using Mimebex.PO.Web.Api.Contracts.Common;
using Mimebex.PO.Web.Module.Lambdas.Contracts.V2;

namespace Mimebex.Content.V2.Packs;

public sealed class LambdaPackReader
{
    private readonly Lazy<(LambdaSnapshotPackageResponse Snapshot, IReadOnlyDictionary<string, string> Docs)> _loaded;

    public LambdaPackReader(Assembly assembly, string resourcePrefix)
    {
        ArgumentNullException.ThrowIfNull(assembly);
        ArgumentException.ThrowIfNullOrWhiteSpace(resourcePrefix);
        Assembly = assembly;
        ResourcePrefix = resourcePrefix;
        // The Lazy defers reading until Load or the provider's callback first runs. In its default
        // thread-safe mode it reads once, and a failed read is cached and rethrown.
        _loaded = new(Read);
    }

    public Assembly Assembly { get; }
    public string ResourcePrefix { get; }
    public string PackResourceName => ResourcePrefix + ".pack.gz";
    public string DocsResourceName => ResourcePrefix + ".docs.gz";

    public LambdaSnapshotPackageResponse Load() => _loaded.Value.Snapshot;

    public InMemoryLambdaProvider Provider()
        => new(() =>
        {
            var (package, docs) = _loaded.Value;
            // A lambda with no docs entry for its Id gets empty markdown.
            return [.. package.Lambdas.Select(l => LambdaPackMapping.ToItem(l, docs.GetValueOrDefault(l.Prose.Id, "")))];
        });

    private (LambdaSnapshotPackageResponse Snapshot, IReadOnlyDictionary<string, string> Docs) Read()
    {
        var package = GzipPackageResource.Load<PackedContentPackage>(Assembly, PackResourceName);
        var docs = GzipPackageResource.Load<Dictionary<string, string>>(Assembly, DocsResourceName);
        // The docs map is returned alongside the assembled package, so Provider can attach each
        // lambda's markdown.
        return (ContentPackShapes.Lambdas.Assemble(package, docs), docs);
    }
}
