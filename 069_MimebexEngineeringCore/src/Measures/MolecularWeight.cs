using Mimebex.Engineering.Core.Validation;
using Mimebex.UnitsOfMeasure;

namespace Mimebex.Engineering.Core.Measures;

/// <summary>
/// Represents molecular weight (M) with automatic unit conversion.
/// Base unit: kilograms per mole (kg/mol).
/// </summary>
public class MolecularWeight : MeasureBase
{
    #region Properties

    /// <summary>Gets the value in grams per mole.</summary>
    public double GPerMol => this.To("g/mol");

    #endregion

    #region Constructors

    private MolecularWeight(double value)
        : base(value, "kg/mol")
    {
    }

    #endregion

    #region Methods

    public static MolecularWeight FromGPerMol(double value)
    {
        return new MolecularWeight(UnitConverter.ConvertFromTo(value, "g/mol", "kg/mol"));
    }

    #endregion

    #region Standard Values

    /// <summary>Dry air — average molecular weight on Earth.</summary>
    public static MolecularWeight AirMa => MolecularWeight.FromGPerMol(28.97);

    #endregion

    #region Calculations

    public static MolecularWeight AparrentMolecularWeight(GasSpecificGravity sg)
    {
        return MolecularWeight.FromGPerMol(sg.Dmnl * MolecularWeight.AirMa.GPerMol);
    }

    #endregion
}
