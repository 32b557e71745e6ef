namespace Mimebex.Engineering.Thermodynamics.Export;

using UnitsOfMeasure;

/// <summary>
/// Unit system selection for Eclipse-style deck export (<see cref="EclipseDeckExport"/>).
/// </summary>
public enum EclipseUnitSystem
{
    /// <summary>Eclipse METRIC units: bar, degC, kg/m³, m³/kmol, cP.</summary>
    Si,

    /// <summary>Eclipse FIELD units: psi, degF, lbm/ft³, ft³/lb-mol, cP.</summary>
    Field,
}

/// <summary>
/// Per-field unit conversions from this package's internal SI values (Pa, K,
/// kg/m³, m³/mol, Pa·s, dimensionless b/b) to Eclipse's METRIC or FIELD
/// conventions, built on <c>UnitConverter.Conversion</c>.
/// </summary>
/// <remarks>
/// Solution GOR additionally uses the ideal-gas standard molar volume at
/// 288.15 K and 101.325 kPa as a fixed constant.
/// </remarks>
public static class EclipseUnits
{
    /// <summary>Eclipse METRIC pressure unit: bar (FIELD: psi).</summary>
    public static double Pressure(double pascal, EclipseUnitSystem units) =>
        UnitConverter.Conversion(pascal, "Pa", units == EclipseUnitSystem.Si ? "bar" : "psi");

    /// <summary>Eclipse METRIC temperature unit: °C (FIELD: °F).</summary>
    public static double Temperature(double kelvin, EclipseUnitSystem units) =>
        UnitConverter.Conversion(kelvin, "degK", units == EclipseUnitSystem.Si ? "degC" : "degF");

    /// <summary>Eclipse METRIC density unit: kg/m³ (FIELD: lbm/ft³).</summary>
    public static double Density(double kgPerM3, EclipseUnitSystem units) =>
        units == EclipseUnitSystem.Si ? kgPerM3 : UnitConverter.Conversion(kgPerM3, "kg/m3", "lbm/ft3");

    /// <summary>Eclipse METRIC critical/standard molar-volume unit: m³/kmol (FIELD: ft³/lb-mol).</summary>
    public static double MolarVolume(double m3PerMol, EclipseUnitSystem units)
    {
        // m³/mol times 1000 gives m³/kmol; for example, 9.86e-5 becomes 0.0986.
        var m3PerKmol = m3PerMol * 1000.0;
        if (units == EclipseUnitSystem.Si)
        {
            return m3PerKmol;
        }

        // One lb-mol is to one kmol as one lbm is to one kg, since molar mass cancels, so this
        // ratio equals the kmol-per-lb-mol factor.
        var kmolPerLbMol = UnitConverter.Conversion(1, "lbm", "kg");
        // m³/kmol times kmol/lb-mol gives m³ per lb-mol, then converted to ft³.
        return UnitConverter.Conversion(m3PerKmol * kmolPerLbMol, "m3", "ft3");
    }

    /// <summary>
    /// Converts solution GOR from this package's mole/mole basis to Eclipse's
    /// volume basis: <c>rsMole</c> mol of gas per mol of oil times the standard
    /// gas molar volume (m³/mol) divided by <c>oilMolarVolumeStdM3PerMol</c>
    /// yields Sm³/Sm³; FIELD converts that to Mscf/stb.
    /// </summary>
    public static double SolutionGor(double rsMole, double oilMolarVolumeStdM3PerMol, EclipseUnitSystem units)
    {
        // Ideal-gas molar volume at 288.15 K and 101.325 kPa, in m³/mol.
        const double standardGasMolarVolumeM3PerMol = 0.023644830035792746;

        // For example, rsMole = 0.5 with an oil volume of 1e-3 m³/mol gives 0.5 × 0.023645 / 0.001
        // ≈ 11.82 Sm³/Sm³.
        var rsSm3PerSm3 = rsMole * standardGasMolarVolumeM3PerMol / oilMolarVolumeStdM3PerMol;
        if (units == EclipseUnitSystem.Si)
        {
            return rsSm3PerSm3;
        }

        // Gas m³ become Mscf and oil m³ become stb, so Sm³/Sm³ becomes Mscf/stb.
        var mscfPerM3 = UnitConverter.Conversion(1, "m3", "mscf");
        var barrelPerM3 = UnitConverter.Conversion(1, "m3", "stb");
        return rsSm3PerSm3 * mscfPerM3 / barrelPerM3;
    }

    /// <summary>Eclipse's dimensionless Bo — written as-is in both unit systems.</summary>
    public static double OilFormationVolumeFactor(double bo) => bo;

    /// <summary>Eclipse METRIC/FIELD viscosity unit: cP.</summary>
    public static double Viscosity(double pascalSeconds) =>
        UnitConverter.Conversion(pascalSeconds, "Pa.s", "cP");

    /// <summary>
    /// Eclipse's Bg in reservoir volume per standard gas volume: METRIC is m³/Sm³;
    /// FIELD is reservoir barrels per Mscf.
    /// </summary>
    public static double GasFormationVolumeFactor(double bgRm3PerSm3, EclipseUnitSystem units)
    {
        if (units == EclipseUnitSystem.Si)
        {
            return bgRm3PerSm3;
        }

        var reservoirBarrelsPerReservoirM3 = UnitConverter.Conversion(1, "m3", "rb");
        var mscfPerM3 = UnitConverter.Conversion(1, "m3", "mscf");
        // Reservoir m³ become rb and standard m³ become Mscf, so m³/Sm³ becomes rb/Mscf.
        return bgRm3PerSm3 * reservoirBarrelsPerReservoirM3 / mscfPerM3;
    }
}
