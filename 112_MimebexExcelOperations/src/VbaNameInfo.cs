/*
 * Immutable record pairing a name with an optional sheet that defaults to null, compared by value.
 */
namespace Mimebex.Excel.Operations;

public sealed record VbaNameInfo(string Name, string? Sheet = null);
