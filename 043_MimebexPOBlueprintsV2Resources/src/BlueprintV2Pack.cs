using System.Reflection;
using Mimebex.Content.V2.Packs;
using Mimebex.PO.Web.Module.Blueprints.Contracts.V2;

namespace Mimebex.PO.Blueprints.V2.Resources;

/// <summary>
/// Access point for the embedded V2 blueprint packs shipped with
/// <c>Mimebex.PO.Blueprints.V2.Resources</c>.
/// </summary>
public static class BlueprintV2Pack
{
    /// <summary>
    /// Each nameof segment tracks a namespace identifier, so renaming one changes this prefix,
    /// which must match the embedded resource names.
    /// </summary>
    public const string ResourcePrefix = $"{nameof(Mimebex)}.{nameof(PO)}.{nameof(Blueprints)}.{nameof(V2)}.{nameof(Resources)}.Packs.blueprints-v2";

    /// <summary>
    /// One reader is shared by Load and the registered provider.
    /// </summary>
    public static BlueprintPackReader Reader { get; } = new(typeof(BlueprintV2Pack).Assembly, ResourcePrefix);

    public static BlueprintSnapshotPackageResponse Load() => Reader.Load();
}
