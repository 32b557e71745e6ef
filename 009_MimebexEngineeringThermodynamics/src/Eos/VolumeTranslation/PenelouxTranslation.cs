using Mimebex.Engineering.Thermodynamics.Abstractions;
using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Thermodynamics.Eos.VolumeTranslation;

/// <summary>
/// Peneloux volume translation: a shift in molar volume that leaves phase equilibrium
/// untouched.
/// </summary>
public sealed class PenelouxTranslation : IVolumeTranslation
{
    public const string CanonicalName = "Peneloux";

    public string Name => CanonicalName;

    /// <summary>
    /// The translation volume for a mixture, in m³/mol.
    /// </summary>
    /// <remarks>
    /// A mole-fraction-weighted sum of component shifts — <c>sum z_i c_i</c>.
    /// </remarks>
    public double MixtureCorrection(double[] z, double[] Tc, double[] Pc, double[] omega)
    {
        // There are no null or length checks. A z longer than Tc, Pc or omega throws
        // IndexOutOfRangeException, and extra entries in those arrays are ignored.
        double sum = 0.0;
        for (int i = 0; i < z.Length; i++)
            sum += z[i] * ComponentCorrection(Tc[i], Pc[i], omega[i]);
        return sum;
    }

    /// <summary>
    /// Per-component Peneloux shift, m³/mol:
    /// <code>
    /// [0.0115831168 + 0.411844152 omega] * [ (1.8 Tc) / (Pc / 6894.757) ]
    /// </code>
    /// evaluated in ft³/lbmol and converted to m³/mol.
    /// </summary>
    public static double ComponentCorrection(double Tc, double Pc, double omega)
    {
        // Tc in K becomes °R and Pc in Pa becomes psia, because the correlation constants are in
        // field units.
        double tcRankine = Tc * 1.8;
        double pcPsia = Pc / 6894.757;
        double terms = (0.0115831168 + (0.411844152 * omega))
                     * (tcRankine / pcPsia);
        // 6.2428e-5 is 0.0283168 m³ per ft³ divided by 453.592 mol per lbmol.
        return terms * 6.242796057614462e-05;                          // ft^3/lbmol -> m^3/mol
    }

    /// <summary>
    /// Per-component shift from the Rackett compressibility factor, m³/mol:
    /// <code>4.43797878 [0.29441 − Zra] (1.8 Tc / (Pc / 6894.757))</code>
    /// evaluated in ft³/lbmol and converted to m³/mol.
    /// </summary>
    public static double ComponentCorrectionRackett(double Tc, double Pc, double Zra)
    {
        // Same unit conversion as the Peneloux correlation. The shift is positive when Zra is
        // below 0.29441.
        double tcRankine = Tc * 1.8;
        double pcPsia = Pc / 6894.757;
        double terms = 4.43797878 * (0.29441 - Zra)
                     * (tcRankine / pcPsia);
        return terms * 6.242796057614462e-05;
    }
}
