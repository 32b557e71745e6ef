/*
 * Resolves every unit the process layer uses from the unit catalogue once, when the class is first
 * touched, and converts quantities onto the SI units the models compute in. Quantity's factory
 * methods tag values with these shared Unit instances, and its To... methods call back into the
 * private To. To returns the value unchanged when the unit is already the target instance, and
 * otherwise applies the catalogue's transformation. A missing transformation or a non-finite
 * result throws instead of returning a number.
 */
using System.Diagnostics;
using Mimebex.UnitsOfMeasure;
using Mimebex.UnitsOfMeasure.Exceptions;
using Mimebex.UnitsOfMeasure.Models.Units;

namespace Mimebex.Engineering.Process;

/// <summary>
/// The SI units the process models compute in, and conversion onto them.
///
/// The correlations are SI. Conversion happens on the boundary, in, and a unit the
/// catalogue cannot find fails here rather than reaching a calculation as whatever
/// number happened to be handed in.
///
/// Field units such as standard cubic feet per day and pounds are accepted on input;
/// every model underneath this layer is written in metres, kilograms, kelvin and
/// pascal.
/// </summary>
internal static class Si
{
    /// <summary>
    /// Each field is filled by Required during static initialization. If any lookup throws, the
    /// class fails to initialize, and every later use of Si throws TypeInitializationException
    /// rather than handing out a null unit.
    /// </summary>
    internal static readonly Unit KelvinUnit = Required("K");
    internal static readonly Unit CelsiusUnit = Required("degC");
    internal static readonly Unit FahrenheitUnit = Required("degF");

    internal static readonly Unit PascalUnit = Required("Pa");
    internal static readonly Unit BarUnit = Required("bar");
    internal static readonly Unit PsiUnit = Required("psi");

    internal static readonly Unit JoulePerMoleUnit = Required("J/mol");
    internal static readonly Unit KilojoulePerKilomoleUnit = Required("kJ/kmol");
    /// <summary>
    /// The heat-capacity unit is per delta kelvin, so it pairs with the temperature-difference unit
    /// below, not with absolute kelvin.
    /// </summary>
    internal static readonly Unit JoulePerMoleKelvinUnit = Required("J/(mol.deltaK)");

    internal static readonly Unit MolePerSecondUnit = Required("mol/s");
    internal static readonly Unit KilomolePerHourUnit = Required("kmol/h");

    internal static readonly Unit KilogramPerSecondUnit = Required("kg/s");
    internal static readonly Unit KilogramPerHourUnit = Required("kg/h");
    internal static readonly Unit PoundMassPerHourUnit = Required("lbm/h");
    internal static readonly Unit TonnePerDayUnit = Required("t/d");

    internal static readonly Unit CubicMetrePerSecondUnit = Required("m3/s");
    internal static readonly Unit CubicMetrePerDayUnit = Required("m3/d");
    internal static readonly Unit BarrelPerDayUnit = Required("bbl/d");
    internal static readonly Unit StockTankBarrelPerDayUnit = Required("STB/d");
    internal static readonly Unit StandardCubicFootPerDayUnit = Required("scf/d");
    internal static readonly Unit ThousandStandardCubicFootPerDayUnit = Required("mscf/d");
    internal static readonly Unit MillionStandardCubicFootPerDayUnit = Required("mmscf/d");

    internal static readonly Unit WattUnit = Required("W");
    internal static readonly Unit KilowattUnit = Required("kW");

    internal static readonly Unit MoleFractionUnit = Required("mol/mol");
    internal static readonly Unit DimensionlessUnit = Required("1");
    internal static readonly Unit MassFractionUnit = Required("kg/kg");

    internal static readonly Unit DeltaKelvinUnit = Required("deltaK");
    internal static readonly Unit WattPerKelvinUnit = Required("W/deltaK");

    /// <summary>
    /// Each converter names only its target; the source unit comes from the quantity. For example,
    /// Quantity.Bar(2).ToPascal() reaches To with BarUnit as source and PascalUnit as target.
    /// </summary>
    internal static double Kelvin(Quantity quantity) => To(quantity, KelvinUnit);

    internal static double Pascal(Quantity quantity) => To(quantity, PascalUnit);

    internal static double JoulePerMole(Quantity quantity) => To(quantity, JoulePerMoleUnit);

    internal static double JoulePerMoleKelvin(Quantity quantity) => To(quantity, JoulePerMoleKelvinUnit);

    internal static double MolePerSecond(Quantity quantity) => To(quantity, MolePerSecondUnit);

    internal static double KilogramPerSecond(Quantity quantity) => To(quantity, KilogramPerSecondUnit);

    internal static double CubicMetrePerSecond(Quantity quantity) => To(quantity, CubicMetrePerSecondUnit);

    internal static double Watt(Quantity quantity) => To(quantity, WattUnit);

    /// <summary>
    /// Fraction converts onto mol/mol, not onto the kg/kg unit that MassFraction uses.
    /// </summary>
    internal static double Fraction(Quantity quantity) => To(quantity, MoleFractionUnit);

    internal static double Dimensionless(Quantity quantity) => To(quantity, DimensionlessUnit);

    internal static double MassFraction(Quantity quantity) => To(quantity, MassFractionUnit);

    internal static double DeltaKelvin(Quantity quantity) => To(quantity, DeltaKelvinUnit);

    internal static double WattPerKelvin(Quantity quantity) => To(quantity, WattPerKelvinUnit);

    private static double To(Quantity quantity, Unit target)
    {
        // This compares references, not values. The shortcut applies when the quantity was built
        // with this same field instance, as each Quantity factory does for its own unit; any other
        // instance takes the transformation path.
        if (ReferenceEquals(quantity.Unit, target))
        {
            return quantity.Value;
        }

        // A null transformation means the catalogue has no route between the two units, such as
        // pascals to kelvin, and that becomes IncompatibleUnitsException.
        var transformation = quantity.Unit.GetTransformationTo(target)
            ?? throw new IncompatibleUnitsException(
                $"Cannot convert {quantity.Unit.Abbreviation} to {target.Abbreviation}.");

        var value = transformation.Transform(quantity.Value);

        // A finite input can still overflow during conversion, so the result is checked again
        // before it reaches a model.
        if (!double.IsFinite(value))
        {
            throw new ArgumentOutOfRangeException(
                nameof(quantity),
                quantity.Value,
                $"Converting {quantity.Value} {quantity.Unit.Abbreviation} to {target.Abbreviation} was not finite.");
        }

        return value;
    }

    /// <summary>
    /// The lookup is by abbreviation string. A null from the catalogue is treated as unreachable
    /// because every abbreviation passed here is fixed in this class.
    /// </summary>
    private static Unit Required(string abbreviation) =>
        UnitConverter.GetUnit(abbreviation)
        ?? throw new UnreachableException(
            $"The unit catalogue has no '{abbreviation}'. Process construction cannot convert without it.");
}
