using Mimebex.XllExpress.Extensibility.Contracts;

namespace Mimebex.XllExpress.Module.Blueprints.Contracts;

/// <summary>
/// The tree the Blueprint Manager shows its blueprints in. A host registers its own to replace the
/// module's flat category tree.
/// </summary>
public interface IBlueprintTreeSource : IContentTreeSource
{
}
