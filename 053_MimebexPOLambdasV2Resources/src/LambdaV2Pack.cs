using System.Reflection;
using Mimebex.Content.V2.Packs;
using Mimebex.PO.Web.Module.Lambdas.Contracts.V2;

namespace Mimebex.PO.Lambdas.V2.Resources;

/// <summary>
/// Loader for the embedded V2 lambda pack.
/// </summary>
public static class LambdaV2Pack
{
    /// <summary>
    /// Manifest resource names follow the root namespace and folder path, so moving or renaming the
    /// Packs folder requires updating this prefix.
    /// </summary>
    public const string ResourcePrefix = "Mimebex.PO.Lambdas.V2.Resources.Packs.lambdas-v2";

    /// <summary>
    /// Returns the pack as a <see cref="LambdaSnapshotPackageResponse"/>.
    /// </summary>
    public static LambdaSnapshotPackageResponse Load() => Reader.Load();

    public static LambdaPackReader Reader { get; } = new(
        typeof(LambdaV2Pack).Assembly,
        ResourcePrefix);
}
