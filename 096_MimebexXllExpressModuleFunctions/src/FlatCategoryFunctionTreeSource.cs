using Mimebex.XllExpress.Extensibility.Builders;
using Mimebex.XllExpress.Extensibility.Contracts;
using Mimebex.XllExpress.Module.Functions.Contracts;

namespace Mimebex.XllExpress.Module.Functions;

/// <summary>
/// An <see cref="IFunctionTreeSource"/> that supplies the flat, one-level category tree
/// of <see cref="FlatCategoryContentTreeSource"/>, where every category sits directly under
/// a single root node.
/// </summary>
public sealed class FlatCategoryFunctionTreeSource : FlatCategoryContentTreeSource, IFunctionTreeSource
{
}
