namespace Mimebex.PO.Web.Module.Blueprints.Contracts.V1;

/// <summary>
/// One lambda a blueprint contributes: name, formula and optional description.
/// </summary>
public sealed record BlueprintLambda
{
    public required string Name { get; init; }
    public required string Formula { get; init; }
    /// <summary>
    /// Empty rather than null when omitted; Name and Formula must be supplied.
    /// </summary>
    public string Description { get; init; } = "";
}
