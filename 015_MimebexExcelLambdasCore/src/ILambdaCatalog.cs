/*
 * Defines cancellable asynchronous catalog access: searching lambdas with a query and listing the
 * categories and tags.
 */
using System.Threading;
using Mimebex.Excel.Lambdas.Core;

namespace Mimebex.Excel.Lambdas.Core;

public interface ILambdaCatalog
{
    Task<LambdaSearchResult> SearchAsync(LambdaSearchQuery query, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<string>> GetCategoriesAsync(CancellationToken cancellationToken = default);
    Task<IReadOnlyList<string>> GetTagsAsync(CancellationToken cancellationToken = default);
}
