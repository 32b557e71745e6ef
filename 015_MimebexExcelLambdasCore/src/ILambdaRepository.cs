/*
 * Loads lambda packs asynchronously, all at once or one by id, where a lookup may return null.
 */
using Mimebex.Excel.Lambdas.Core.Canonical;

namespace Mimebex.Excel.Lambdas.Core;

public interface ILambdaRepository
{
    Task<IReadOnlyList<ExcelLambdaPack>> GetAllAsync(CancellationToken cancellationToken = default);
    Task<ExcelLambdaPack?> GetByIdAsync(string id, CancellationToken cancellationToken = default);
}
