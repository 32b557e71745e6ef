using Mimebex.Engineering.Core.Measures;

namespace Mimebex.Engineering.Core.Validation;

/// <summary>
/// Operating bounds for apparent gas molecular weight across the pure-component range.
/// </summary>
public static class MolecularWeightBounds
{
    /// <summary>
    /// Natural gas apparent molecular weight M_a in g/mol. Operational span through CO2.
    /// </summary>
    public static readonly MeasureBounds<MolecularWeight> Gas = new(
        Name: "Molecular Weight",
        Measure: mw => mw.GPerMol,
        Unit: "g/mol",
        Min: 14.485,
        Max: 52.146,
        OperationalMin: 16.0,
        OperationalMax: 30.0);
}
