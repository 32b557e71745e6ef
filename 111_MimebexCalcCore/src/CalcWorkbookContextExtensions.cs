/*
 * Builds CalcWorkbookContext instances fluently. Each helper first rejects a null context or
 * argument with ArgumentNullException. It then returns a copy made with a record 'with'
 * expression, leaving the receiver unchanged. The list helpers create a new collection holding the
 * existing items followed by the added ones, so chained calls only ever append. Anchor and options
 * are replaced outright rather than merged.
 */
namespace Mimebex.Calc.Core;

/// <summary>
/// All fluent helpers now return new instances via 'with' to preserve immutability.
/// </summary>
public static class CalcWorkbookContextExtensions
{
    /// <summary>
    /// Appends one sheet after any already present; no duplicate check is made, so adding the same
    /// sheet twice yields two entries.
    /// </summary>
    public static CalcWorkbookContext WithSheet(this CalcWorkbookContext ctx, CalcSheet sheet)
    {
        ArgumentNullException.ThrowIfNull(ctx);
        ArgumentNullException.ThrowIfNull(sheet);
        return ctx with
        {
            Sheets = [..ctx.Sheets, sheet]
        };
    }

    /// <summary>
    /// The sequence is enumerated once, at call time, into the new list, so later changes to a lazy
    /// source do not reach the returned context; an empty sequence yields a copy with the same
    /// sheets.
    /// </summary>
    public static CalcWorkbookContext WithSheets(this CalcWorkbookContext ctx, IEnumerable<CalcSheet> sheets)
    {
        ArgumentNullException.ThrowIfNull(ctx);
        ArgumentNullException.ThrowIfNull(sheets);
        return ctx with
        {
            Sheets = [..ctx.Sheets, ..sheets]
        };
    }

    public static CalcWorkbookContext WithLambda(this CalcWorkbookContext ctx, CalcLambdaDefinition lambda)
    {
        ArgumentNullException.ThrowIfNull(ctx);
        ArgumentNullException.ThrowIfNull(lambda);
        return ctx with
        {
            Lambdas = [..ctx.Lambdas, lambda]
        };
    }

    public static CalcWorkbookContext WithLambdas(
        this CalcWorkbookContext ctx,
        IEnumerable<CalcLambdaDefinition> lambdas)
    {
        ArgumentNullException.ThrowIfNull(ctx);
        ArgumentNullException.ThrowIfNull(lambdas);
        return ctx with
        {
            Lambdas = [..ctx.Lambdas, ..lambdas]
        };
    }

    /// <summary>
    /// New ranges land after existing ones, so a range already present keeps its earlier position
    /// in the list.
    /// </summary>
    public static CalcWorkbookContext WithNamedRange(this CalcWorkbookContext ctx, CalcNamedRange namedRange)
    {
        ArgumentNullException.ThrowIfNull(ctx);
        ArgumentNullException.ThrowIfNull(namedRange);
        return ctx with
        {
            NamedRanges = [..ctx.NamedRanges, namedRange]
        };
    }

    public static CalcWorkbookContext WithNamedRanges(
        this CalcWorkbookContext ctx,
        IEnumerable<CalcNamedRange> namedRanges)
    {
        ArgumentNullException.ThrowIfNull(ctx);
        ArgumentNullException.ThrowIfNull(namedRanges);
        return ctx with
        {
            NamedRanges = [..ctx.NamedRanges, ..namedRanges]
        };
    }

    public static CalcWorkbookContext WithFunction(this CalcWorkbookContext ctx, CalcFunction function)
    {
        ArgumentNullException.ThrowIfNull(ctx);
        ArgumentNullException.ThrowIfNull(function);
        return ctx with
        {
            Functions = [..ctx.Functions, function]
        };
    }

    public static CalcWorkbookContext WithFunctions(this CalcWorkbookContext ctx, IEnumerable<CalcFunction> functions)
    {
        ArgumentNullException.ThrowIfNull(ctx);
        ArgumentNullException.ThrowIfNull(functions);
        return ctx with
        {
            Functions = [..ctx.Functions, ..functions]
        };
    }

    /// <summary>
    /// Replaces the previous anchor instead of combining with it.
    /// </summary>
    public static CalcWorkbookContext WithAnchor(this CalcWorkbookContext ctx, CalcAnchor anchor)
    {
        ArgumentNullException.ThrowIfNull(ctx);
        ArgumentNullException.ThrowIfNull(anchor);
        return ctx with
        {
            Anchor = anchor
        };
    }

    /// <summary>
    /// Replaces the whole options object, so flags not set on the new instance are not carried over
    /// from the old one.
    /// </summary>
    public static CalcWorkbookContext WithOptions(this CalcWorkbookContext ctx, CalcOptions options)
    {
        ArgumentNullException.ThrowIfNull(ctx);
        ArgumentNullException.ThrowIfNull(options);
        return ctx with
        {
            Options = options
        };
    }
}
