/*
 * Exposes the inherited flat category content tree as an ILambdaTreeSource, adding no members.
 */
using Mimebex.XllExpress.Extensibility.Contracts;
using Mimebex.XllExpress.Module.Lambdas.Contracts;

namespace Mimebex.XllExpress.Module.Lambdas;

public sealed class FlatCategoryLambdaTreeSource : FlatCategoryContentTreeSource, ILambdaTreeSource
{
}
