namespace Mimebex.Excel.Lambdas.Core;

/// <summary>
/// Convenience helpers developed around <see cref="ILambdaProvider"/>.
/// </summary>
public static class LambdaProviderExtensions
{
    /// <summary>
    /// Lists the provider's full details — one <see cref="ILambdaProvider.GetAsync"/> per listed lambda — skipping any lambda whose detail comes back <c>null</c>.
    /// </summary>
    public static async Task<IReadOnlyList<LambdaDetail>> ListDetailsAsync(
        this ILambdaProvider provider,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(provider);

        var listing = await provider.ListAsync(null, cancellationToken).ConfigureAwait(false);
        // Capacity is only an upper bound, since null details are skipped.
        var details = new List<LambdaDetail>(listing.Count);

        foreach (var entry in listing)
        {
            // Fetches run one at a time, so results keep the listing's order.
            var detail = await provider.GetAsync(entry.Id, cancellationToken).ConfigureAwait(false);
            if (detail != null)
            {
                details.Add(detail);
            }
        }

        return details;
    }
}
