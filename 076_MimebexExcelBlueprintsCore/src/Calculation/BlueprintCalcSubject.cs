using Mimebex.Excel.Core;

namespace Mimebex.Excel.Blueprints.Core.Calculation;

/// <summary>
/// A single blueprint, shaped for the generic Mimebex calculation compiler.
/// </summary>
/// <remarks>
/// <para>
/// <see cref="SourceContent"/> is the blueprint's rendered Markdown document.
/// </para>
/// <para>
/// <see cref="NamedRanges"/> are the authored names that point into a range.
/// <see cref="Lambdas"/> are the remaining authored names, carried with their
/// formulas.
/// </para>
/// </remarks>
public sealed record BlueprintCalcSubject(
    string Id,
    string Name,
    string Category,
    string SourceContent,
    IReadOnlyList<BlueprintNamedRange> NamedRanges,
    IReadOnlyList<BlueprintLambdaRef> Lambdas)
{
    /// <summary>
    /// Build the subject for <paramref name="item"/>. The source is the blueprint's
    /// rendered Markdown; the named ranges and lambdas are read from the authored
    /// names of the blueprint's snapshot.
    /// </summary>
    /// <param name="item">The loaded blueprint.</param>
    /// <returns>The compiles-from subject.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="item"/> is null.</exception>
    public static BlueprintCalcSubject Of(BlueprintItem item)
    {
        ArgumentNullException.ThrowIfNull(item);

        // Every authored name is read once and lands in exactly one list: range names become
        // NamedRanges, and all others become Lambdas.
        IReadOnlyList<NamedRange> names = BlueprintNames.Authored(item.Snapshot.Names);
        // A blank or whitespace comment becomes a null Description, so consumers only need a null
        // check.
        var ranges = names
            .Where(BlueprintNames.IsRange)
            .Select(n => new BlueprintNamedRange
            {
                Name = n.Name,
                RefersTo = BlueprintNames.LocalAddress(n.RefersTo),
                Description = string.IsNullOrWhiteSpace(n.Comment) ? null : n.Comment,
            })
            .ToList();
        var lambdas = names
            .Where(n => !BlueprintNames.IsRange(n))
            .Select(n => new BlueprintLambdaRef(n.Name, BlueprintNames.Formula(n)))
            .ToList();

        // The subject's Id is the listing slug, not the title.
        return new BlueprintCalcSubject(
            item.Listing.Slug,
            item.Listing.Title,
            item.Listing.Category,
            BlueprintMarkdownDocument.Render(item.Detail, item.Snapshot),
            ranges,
            lambdas);
    }
}
