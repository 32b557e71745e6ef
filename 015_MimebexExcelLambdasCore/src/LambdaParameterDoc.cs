namespace Mimebex.Excel.Lambdas.Core;

/// <summary>
/// One parameter in a LAMBDA definition reference.
/// </summary>
/// <param name="Name">Excel-facing, case-insensitive parameter name.</param>
/// <param name="Unit">Units or accepted value form.</param>
/// <param name="Description">Semantics of this parameter.</param>
public sealed record LambdaParameterDoc(string Name, string Unit, string Description);
