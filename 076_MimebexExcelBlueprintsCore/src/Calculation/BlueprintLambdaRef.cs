namespace Mimebex.Excel.Blueprints.Core.Calculation;

/// <summary>
/// Represents a lambda reference for snapshot transfer.
/// </summary>
/// <param name="Name">The lambda name (without LAMBDA. prefix).</param>
/// <param name="Formula">The lambda formula.</param>
public readonly record struct BlueprintLambdaRef(string Name, string Formula);
