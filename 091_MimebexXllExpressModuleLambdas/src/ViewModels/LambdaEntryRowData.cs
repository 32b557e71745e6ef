namespace Mimebex.XllExpress.Module.Lambdas.ViewModels;

/// <summary>
/// Read-only snapshot of a single workbook-scoped LAMBDA for the manager grid.
/// </summary>
public sealed record LambdaEntryRowData(string Name, string Formula, string Comment);
