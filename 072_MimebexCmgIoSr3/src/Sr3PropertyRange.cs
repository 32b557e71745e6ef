namespace Mimebex.Cmg.Io.Sr3;

/// <summary>
/// The minimum and maximum of one variable, identified by its keyword.
/// </summary>
public readonly record struct Sr3PropertyRange(string Keyword, double Min, double Max)
{
}
