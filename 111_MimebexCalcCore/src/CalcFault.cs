namespace Mimebex.Calc.Core;

/// <summary>
/// A structured, non-fatal problem met during recalculation (a missing sheet, an unresolvable name):
/// a machine-readable code and a human-readable message.
/// </summary>
public sealed record CalcFault(string Code, string Message);
