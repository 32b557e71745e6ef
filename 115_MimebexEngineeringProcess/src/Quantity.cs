using Mimebex.UnitsOfMeasure.Models.Units;

namespace Mimebex.Engineering.Process;

/// <summary>
/// A value carrying its own unit.
///
/// Conversion is always a conversion between two named instances of the same unit,
/// and a unit that cannot be converted fails rather than passing through as a
/// different scale. One quantity per metric; there is no separate mass quantity and
/// separate mole quantity — the unit of measure is the distinction, and a classifier
/// cannot substitute for a unit.
/// </summary>
public readonly record struct Quantity
{
    /// <summary>The value, in <see cref="Unit"/>.</summary>
    public double Value { get; }

    /// <summary>The unit the value is expressed in.</summary>
    public Unit Unit { get; }

    /// <summary>Describes a quantity.</summary>
    public Quantity(double value, Unit unit)
    {
        // NaN and both infinities are rejected, but the sign is not checked. A negative kelvin or
        // pascal value passes here.
        if (!double.IsFinite(value))
        {
            throw new ArgumentOutOfRangeException(nameof(value), value, "A quantity must be finite.");
        }

        // default(Quantity) bypasses this constructor and carries a zero value with a null unit.
        // Record equality compares Value and Unit as stored, not converted magnitude, so Bar(1)
        // and Pascal(100000) are not equal.
        ArgumentNullException.ThrowIfNull(unit);

        Value = value;
        Unit = unit;
    }

    /// <summary>A temperature in kelvin (K).</summary>
    public static Quantity Kelvin(double kelvin) => new(kelvin, Si.KelvinUnit);

    /// <summary>A temperature in degrees Celsius.</summary>
    public static Quantity Celsius(double celsius) => new(celsius, Si.CelsiusUnit);

    /// <summary>A temperature in degrees Fahrenheit.</summary>
    public static Quantity Fahrenheit(double fahrenheit) => new(fahrenheit, Si.FahrenheitUnit);

    /// <summary>A pressure in pascals (Pa).</summary>
    public static Quantity Pascal(double pascal) => new(pascal, Si.PascalUnit);

    /// <summary>A pressure in bar.</summary>
    public static Quantity Bar(double bar) => new(bar, Si.BarUnit);

    /// <summary>A pressure in pounds per square inch.</summary>
    public static Quantity Psi(double psi) => new(psi, Si.PsiUnit);

    /// <summary>A molar enthalpy in joules per mole.</summary>
    public static Quantity JoulePerMole(double joulePerMole) => new(joulePerMole, Si.JoulePerMoleUnit);

    /// <summary>A molar enthalpy in kilojoules per kilomole.</summary>
    public static Quantity KilojoulePerKilomole(double kilojoulePerKilomole) => new(kilojoulePerKilomole, Si.KilojoulePerKilomoleUnit);

    /// <summary>A molar heat capacity in joules per mole-kelvin.</summary>
    public static Quantity JoulePerMoleKelvin(double joulePerMoleKelvin) => new(joulePerMoleKelvin, Si.JoulePerMoleKelvinUnit);

    /// <summary>A molar flow in moles per second.</summary>
    public static Quantity MolePerSecond(double molePerSecond) => new(molePerSecond, Si.MolePerSecondUnit);

    /// <summary>A molar flow in kilomoles per hour.</summary>
    public static Quantity KilomolePerHour(double kilomolePerHour) => new(kilomolePerHour, Si.KilomolePerHourUnit);

    /// <summary>A mass flow in kilograms per second.</summary>
    public static Quantity KilogramPerSecond(double kilogramPerSecond) => new(kilogramPerSecond, Si.KilogramPerSecondUnit);

    /// <summary>A mass flow in kilograms per hour.</summary>
    public static Quantity KilogramPerHour(double kilogramPerHour) => new(kilogramPerHour, Si.KilogramPerHourUnit);

    /// <summary>A mass flow in pounds per hour.</summary>
    public static Quantity PoundMassPerHour(double poundMassPerHour) => new(poundMassPerHour, Si.PoundMassPerHourUnit);

    /// <summary>A mass flow in tonnes per day.</summary>
    public static Quantity TonnePerDay(double tonnePerDay) => new(tonnePerDay, Si.TonnePerDayUnit);

    /// <summary>A volumetric flow in cubic metres per second.</summary>
    public static Quantity CubicMetrePerSecond(double cubicMetrePerSecond) => new(cubicMetrePerSecond, Si.CubicMetrePerSecondUnit);

    /// <summary>A volumetric flow in cubic metres per day.</summary>
    public static Quantity CubicMetrePerDay(double cubicMetrePerDay) => new(cubicMetrePerDay, Si.CubicMetrePerDayUnit);

    /// <summary>A volumetric flow in standard cubic metres per day.</summary>
    public static Quantity StandardCubicMetrePerDay(double standardCubicMetrePerDay) => CubicMetrePerDay(standardCubicMetrePerDay);

    /// <summary>A liquid volumetric flow in barrels per day.</summary>
    public static Quantity BarrelPerDay(double barrelPerDay) => new(barrelPerDay, Si.BarrelPerDayUnit);

    /// <summary>A volumetric flow in stock-tank barrels per day.</summary>
    public static Quantity StockTankBarrelPerDay(double stockTankBarrelPerDay) => new(stockTankBarrelPerDay, Si.StockTankBarrelPerDayUnit);

    /// <summary>A volumetric flow in standard cubic feet per day.</summary>
    public static Quantity StandardCubicFootPerDay(double standardCubicFootPerDay) => new(standardCubicFootPerDay, Si.StandardCubicFootPerDayUnit);

    /// <summary>A volumetric flow in thousands of standard cubic feet per day.</summary>
    public static Quantity ThousandStandardCubicFootPerDay(double thousandStandardCubicFootPerDay) => new(thousandStandardCubicFootPerDay, Si.ThousandStandardCubicFootPerDayUnit);

    /// <summary>A volumetric flow in millions of standard cubic feet per day.</summary>
    public static Quantity MillionStandardCubicFootPerDay(double millionStandardCubicFootPerDay) => new(millionStandardCubicFootPerDay, Si.MillionStandardCubicFootPerDayUnit);

    /// <summary>A power in watts (W).</summary>
    public static Quantity Watt(double watt) => new(watt, Si.WattUnit);

    /// <summary>A power in kilowatts.</summary>
    public static Quantity Kilowatt(double kilowatt) => new(kilowatt, Si.KilowattUnit);

    /// <summary>A dimensionless quantity.</summary>
    public static Quantity Dimensionless(double value) => new(value, Si.DimensionlessUnit);

    /// <summary>A mole fraction in mol/mol.</summary>
    public static Quantity MoleFraction(double moleFraction) => new(moleFraction, Si.MoleFractionUnit);

    /// <summary>A mass fraction in kg/kg.</summary>
    public static Quantity MassFraction(double massFraction) => new(massFraction, Si.MassFractionUnit);

    /// <summary>A difference of temperature in a delta kelvin.</summary>
    public static Quantity DeltaKelvin(double deltaKelvin) => new(deltaKelvin, Si.DeltaKelvinUnit);

    /// <summary>A constant in watts per kelvin.</summary>
    public static Quantity WattPerKelvin(double wattPerKelvin) => new(wattPerKelvin, Si.WattPerKelvinUnit);

    /// <summary>This quantity as a thermodynamic temperature in kelvin.</summary>
    public double ToKelvin() => Si.Kelvin(this);

    /// <summary>This quantity as a pressure in pascals.</summary>
    public double ToPascal() => Si.Pascal(this);

    /// <summary>This quantity as a molar flow in moles per second.</summary>
    public double ToMolePerSecond() => Si.MolePerSecond(this);
}
