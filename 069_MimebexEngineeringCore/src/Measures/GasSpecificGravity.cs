namespace Mimebex.Engineering.Core.Measures;

/// <summary>
/// Represents gas specific gravity (γg), a dimensionless quantity describing the mixture density
/// relative to air density.
/// </summary>
public class GasSpecificGravity : DimensionlessBase
{
    private GasSpecificGravity(double value)
        : base(value)
    {
    }

    public static GasSpecificGravity From(double value)
    {
        return new GasSpecificGravity(value);
    }

    public static GasSpecificGravity FromMolarWeight(MolecularWeight mw)
    {
        return new GasSpecificGravity(mw.GPerMol / MolecularWeight.AirMa.GPerMol);
    }
}
