namespace Mimebex.UnitsOfMeasure;

/// <summary>
/// A unit token that is ambiguous between two or more quantities.
/// </summary>
public sealed record AmbiguousUnit(string Text, string ResolvesTo, string Meaning);
