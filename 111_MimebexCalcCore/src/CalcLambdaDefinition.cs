namespace Mimebex.Calc.Core;

/// <summary>Definition of a calc LAMBDA: name and definition text.</summary>
public record CalcLambdaDefinition(string Name, string Definition);
