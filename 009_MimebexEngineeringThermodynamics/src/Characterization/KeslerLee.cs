using Mimebex.Engineering.Thermodynamics.Abstractions;
using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Thermodynamics.Characterization;

/// <summary>
/// Kesler–Lee (1976) petroleum cut correlation: estimates Tc, Pc, and a Lee–Kesler acentric factor
/// for a pseudo-component from its normal boiling point and specific gravity. Output is SI units
/// (K, Pa, dimensionless); the critical pressure and molar mass are evaluated in °R and psia. The
/// atmospheric-pressure reference in the acentric factor is 101 325 Pa (1 atm).
/// </summary>
public sealed class KeslerLee : ICharacterization, IFittedMolarMassRange
{
    private const double PsiaToPa = 6894.757;
    private const double Patm = 101325.0;

    /// <inheritdoc />
    public string Name => "Kesler-Lee";

    /// <summary>The low end of the published fitted range, in g/mol.</summary>
    double IFittedMolarMassRange.FittedMinimumMolarMass => 60.0;

    /// <summary>The high end of the published fitted range, in g/mol.</summary>
    double IFittedMolarMassRange.FittedMaximumMolarMass => 650.0;

    string IFittedMolarMassRange.FittedRangeSource => "Kesler and Lee (1976)";

    public double CriticalTemperature(double Tb, double sg)
    {
        // Input: Tb in K, sg water-basis. Output: Tc in K (SI form of the correlation).
        double TcK = 189.8 + 450.6 * sg + (0.4244 + 0.1174 * sg) * Tb
                   + (0.1441 - 1.0069 * sg) * 1e5 / Tb;
        return TcK;
    }

    public double CriticalPressure(double Tb, double sg)
    {
        // Input: Tb in K, sg water-basis. Output: Pc in Pa.
        // Convert Tb K → °R for the correlation, which yields psia.
        double TbR = Tb * 1.8;
        // These scale the first, second and third powers of Tb in °R. The exponent is the natural
        // log of Pc in psia.
        const double ntbk = 0.001, nt2bk = 0.0000001, nt3bk = 0.0000000001;
        var exp = 8.3634 - 0.0566 / sg
               - (0.24244 + 2.2898 / sg + 0.11857 / (sg * sg)) * ntbk * TbR
               + (1.4685 + 3.648 / sg + 0.47227 / (sg * sg)) * nt2bk * TbR * TbR
               - (0.42019 + 1.6977 / (sg * sg)) * nt3bk * TbR * TbR * TbR;
        double pcPsia = Math.Exp(exp);
        return pcPsia * PsiaToPa;
    }

    public double AcentricFactor(double Tb, double sg, double Tc, double Pc)
    {
        // Input: Tb (K), sg, Tc (K), Pc (Pa). Output: ω (dimensionless).
        double TbR = Tb * 1.8;
        // A ratio of absolute temperatures is the same in K or °R, so Tc must be absolute and in
        // the same unit as Tb.
        double tbrat = Tb / Tc;       // ratio in K-K = same as °R-°R
        // Pc must arrive in Pa to match Patm. The result is Pc in atmospheres.
        double pcrat = Pc / Patm;     // reduced by 1 atm
        double omega;
        // Below a reduced boiling point of 0.8 the vapour-pressure form is used and returns
        // directly. Above it, the Watson-factor form is used.
        if (tbrat < 0.8)
        {
            double oA = -Math.Log(pcrat) - 5.92714 + 6.09648 / tbrat + 1.28862 * Math.Log(tbrat) - 0.169347 * Math.Pow(tbrat, 6.0);
            double oB = 15.2518 - 15.6875 / tbrat - 13.4721 * Math.Log(tbrat) + 0.43577 * Math.Pow(tbrat, 6.0);
            return oA / oB;
        }
        // Tb^(1/3) in °R divided by SG is the Watson characterization factor, so Tb must be in °R
        // here.
        double performula = Math.Pow(TbR, 1.0 / 3.0) / sg;
        omega = -7.904 + 0.1352 * performula - 0.007465 * performula * performula +
                8.359 * tbrat + (1.408 - 0.01063 * performula) / tbrat;
        return omega;
    }

    public double MolecularWeight(double Tb, double sg)
    {
        // Input: Tb (K), sg. Output: Mw (g/mol per Kesler–Lee).
        double TbR = Tb * 1.8;       // K → °R
        // The terms are in °R, so the K → °R conversion above is required. The result is g/mol.
        double MwLL = -12272.6 + 9486.4 * sg + (4.6523 - 3.3287 * sg) * TbR +
                      (1.0 - 0.77084 * sg - 0.02058 * sg * sg) *
                      (1.3437 - 720.79 / TbR) * 1e7 / TbR +
                      (1.0 - 0.80882 * sg + 0.02226 * sg * sg) *
                      (1.8828 - 181.98 / TbR) * 1e12 / (TbR * TbR * TbR);
        return MwLL;
    }

    // Boiling-point bounds in K: the minimum of the molar mass is searched on [200 K, 450 K], and the
    // rising branch is solved up to 1600 K.
    private const double BoilingPointLower = 200.0;
    private const double MinimumSearchUpper = 450.0;
    private const double BoilingPointUpper = 1600.0;

    /// <summary>
    /// Inverts <see cref="MolecularWeight"/>: given Mw (g/mol) and sg, returns Tb (K) on the rising branch
    /// above the molar-mass minimum.
    /// </summary>
    public double BoilingPoint(double Mw, double sg)
    {
        // Input: Mw (g/mol), sg. Output: Tb (K).
        //
        // Kesler–Lee's MolecularWeight is not monotone in Tb at low temperature, so the minimum of the
        // molar mass is located first by golden-section search; above it the curve rises and holds one
        // Tb per Mw.
        double a = BoilingPointLower;
        double b = MinimumSearchUpper;
        double ratio = (Math.Sqrt(5.0) - 1.0) / 2.0;
        // Golden-section search assumes a single minimum on [200 K, 450 K]. Each step keeps the
        // side holding the smaller molar mass, and 100 steps shrink the 250 K interval far below
        // rounding.
        for (int i = 0; i < 100; i++)
        {
            double x1 = b - ratio * (b - a);
            double x2 = a + ratio * (b - a);
            if (MolecularWeight(x1, sg) < MolecularWeight(x2, sg)) b = x2; else a = x1;
        }
        double tLo = 0.5 * (a + b);
        double tHi = BoilingPointUpper;

        // The negated comparisons also reject NaN. The range is the molar mass at the minimum up
        // to that at 1600 K.
        if (!(Mw >= MolecularWeight(tLo, sg)) || !(Mw <= MolecularWeight(tHi, sg)))
            throw new ArgumentOutOfRangeException(nameof(Mw), Mw,
                $"Kesler–Lee has no boiling point for {Mw:0.#} g/mol at SG {sg:0.###}: its molar mass runs from " +
                $"{MolecularWeight(tLo, sg):0.#} to {MolecularWeight(tHi, sg):0} g/mol on the rising branch.");

        // Bisection on the rising branch.
        const int maxIter = 100;
        double tol = 1e-10;
        // Bisection is valid only because the molar mass rises monotonically between tLo and tHi.
        // About 44 halvings reach the 1e-10 K tolerance, well under the cap.
        for (int i = 0; i < maxIter && tHi - tLo > tol; i++)
        {
            double mid = 0.5 * (tLo + tHi);
            if (MolecularWeight(mid, sg) < Mw) tLo = mid; else tHi = mid;
        }
        double root = 0.5 * (tLo + tHi);
        return root;
    }

    public Component Characterize(string name, double Mw, double sg)
    {
        // Order matters: Tc and Pc come from Tb, and the acentric factor needs all three.
        double Tb = BoilingPoint(Mw, sg);
        double Tc = CriticalTemperature(Tb, sg);
        double Pc = CriticalPressure(Tb, sg);
        double omega = AcentricFactor(Tb, sg, Tc, Pc);
        return new Component(
            Name: name, Tc: Tc, Pc: Pc, Omega: omega, Mw: Mw / 1000.0,
            Tb: Tb, Vc: null, Zc: null,
            Kind: ComponentKind.SCN);
    }
}
