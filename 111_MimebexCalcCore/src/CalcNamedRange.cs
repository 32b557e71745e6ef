namespace Mimebex.Calc.Core;

/// <summary>Named range for names resolution: name and reference string (e.g. "A1" or "sheet1!B2:C4").</summary>
public record CalcNamedRange(string Name, string Reference);
