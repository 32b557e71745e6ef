/*
 * Carries one example's invocation, expected result and tolerance, all kept as text.
 */
namespace Mimebex.Excel.Lambdas.Core.Canonical;

public sealed record ExcelLambdaMarkdownExample(
    string Invocation,
    string Expected,
    string Tolerance);
