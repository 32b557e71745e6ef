using Mimebex.XllExpress.Extensibility.Contracts;

namespace Mimebex.XllExpress.Module.Lambdas.Contracts;

/// <summary>
/// The tree the Lambda Manager shows its lambdas in. A host registers its own to replace the
/// module's flat category tree.
/// </summary>
public interface ILambdaTreeSource : IContentTreeSource
{
}
