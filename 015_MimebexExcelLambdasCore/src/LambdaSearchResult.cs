using System.Collections.Generic;
namespace Mimebex.Excel.Lambdas.Core;

/// <summary>Result returned by <see cref="ILambdaProvider.SearchAsync"/>.</summary>
/// <param name="Lambdas">Matching excel Lambdas.</param>
/// <param name="TotalCount">Total matching count before any future paging support is added.</param>
public sealed record LambdaSearchResult(IReadOnlyList<LambdaSummary> Lambdas, int TotalCount);
