/*
 * Holds one test invocation with its expected numbers and tolerance, and passes formatting,
 * parsing, flattening and comparison on to LambdaExpectedValues.
 */
namespace Mimebex.Excel.Lambdas.Core.Canonical;

public sealed class ExcelLambdaTestCase
{
    /// <summary>
    /// "R" is the .NET round-trip format, so parsing the text gives back the same double.
    /// </summary>
    public const string RoundTripFormat = "R";

    public string Invocation { get; init; } = string.Empty;

    public IReadOnlyList<double> Expected { get; init; } = Array.Empty<double>();

    /// <summary>
    /// A test case that sets no tolerance compares with 0.01.
    /// </summary>
    public double Tolerance { get; init; } = 0.01;

    /// <summary>
    /// True only for exactly one expected value; an empty list counts as not scalar.
    /// </summary>
    public bool IsScalar => Expected.Count == 1;

    public string FormatExpected(string format = "G10")
        => Format(Expected, format);

    public static string Format(IReadOnlyList<double> values, string format = "G10")
        => LambdaExpectedValues.Format(values, format);

    public (bool Passed, string Message) Compare(IReadOnlyList<double> actual)
        => LambdaExpectedValues.Compare(Expected, Tolerance, actual);

    public static IReadOnlyList<double> Flatten(object value)
        => LambdaExpectedValues.Flatten(value);

    public static IReadOnlyList<double> ParseExpected(string text)
        => LambdaExpectedValues.Parse(text);
}
