/*
 * Reuses the flat-category content tree source as a blueprint tree source, adding nothing.
 */
using Mimebex.XllExpress.Extensibility.Contracts;
using Mimebex.XllExpress.Module.Blueprints.Contracts;

namespace Mimebex.XllExpress.Module.Blueprints;

public sealed class FlatCategoryBlueprintTreeSource : FlatCategoryContentTreeSource, IBlueprintTreeSource
{
}
