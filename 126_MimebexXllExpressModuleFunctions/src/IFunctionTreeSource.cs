using Mimebex.XllExpress.Extensibility.Contracts;

namespace Mimebex.XllExpress.Module.Functions.Contracts;

/// <summary>
/// The tree the Function Browser shows its functions in. A host registers its own to replace the
/// module's flat category tree.
/// </summary>
public interface IFunctionTreeSource : IContentTreeSource
{
}
