using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Thermodynamics.Flash;

/// <summary>
/// Canonical independent-specification type for all flash calculations.
///
/// All thermodynamic properties are expressed in SI: K, Pa, J/mol, J/(mol·K).
/// Ratios (BetaPhase) remain dimensionless [0,1].
/// </summary>
public abstract record FlashSpec
{
    /// <summary>
    /// The private constructor closes the hierarchy: only the nested records can call it, so no
    /// type outside this file can become a FlashSpec. Record equality also compares the runtime
    /// type, so PH(1e5, 300) and PS(1e5, 300) are never equal even though their numbers match.
    /// </summary>
    private FlashSpec()
    {
    }

    /// <summary>Fix temperature (K) and pressure (Pa): isothermal-isobaric flash (TP).</summary>
    public sealed record TP(double T, double P) : FlashSpec;

    /// <summary>Fix pressure (Pa) and molar enthalpy (J/mol): isenthalpic flash.</summary>
    public sealed record PH(double P, double H) : FlashSpec;

    /// <summary>Fix pressure (Pa) and molar entropy (J/(mol·K)): isentropic flash.</summary>
    public sealed record PS(double P, double S) : FlashSpec;

    /// <summary>Fix pressure (Pa) and molar internal energy (J/mol): isobaric-isoenergetic flash.</summary>
    public sealed record PU(double P, double U) : FlashSpec;

    /// <summary>Fix molar internal energy (J/mol) and molar volume (m³/mol): isenergetic-isochoric flash.</summary>
    public sealed record UV(double U, double MolarVolume) : FlashSpec;

    /// <summary>Fix temperature (K) and molar volume (m³/mol): isothermal-isochoric flash.</summary>
    public sealed record TV(double T, double MolarVolume) : FlashSpec;

    /// <summary>Fix pressure and vapor fraction: bubble/dew point calculations.</summary>
    public sealed record PVF(
        double P,
        double Beta,
        SaturationBranch Branch = SaturationBranch.Unknown) : FlashSpec;

    /// <summary>Fix temperature and vapor fraction: isothermal flash by vapor fraction.</summary>
    public sealed record TVF(
        double T,
        double Beta,
        SaturationBranch Branch = SaturationBranch.Unknown) : FlashSpec;
}
