namespace Mimebex.PO.Web.Module.Blueprints.Contracts.V1;

/// <summary>
/// One named range a blueprint contributes: name, what it refers to and optional description.
/// </summary>
public sealed record BlueprintNamedRange
{
    public required string Name { get; init; }
    public required string RefersTo { get; init; }
    /// <summary>
    /// Empty rather than null when omitted; only Name and RefersTo are required.
    /// </summary>
    public string Description { get; init; } = "";
}
