namespace Mimebex.XllExpress.Module.Lambdas.ViewModels;

/// <summary>
/// Read-only row snapshot of a lambda parameter: its name, unit and description.
/// </summary>
public sealed record ParameterRowData(string Name, string Unit, string Description);
