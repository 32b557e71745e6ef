namespace Mimebex.Engineering.Process.Flowsheet;

/// <summary>
/// A material tear candidate's score: whether its stream is known before the
/// pass, how many components it carries and its total molar flow.
/// </summary>
internal readonly record struct TearScore(bool SeedKnown, int Components, double Flow);
