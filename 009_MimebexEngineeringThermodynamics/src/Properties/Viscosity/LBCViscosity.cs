using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;
using Mimebex.Engineering.Thermodynamics.Abstractions;
using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Thermodynamics.Properties.Viscosity;

/// <summary>
/// LBC viscosity correlation of Lohrenz, Bray, and Clark (JPT, 1964): the reduced density
/// enters a degree-4 polynomial whose fourth power is shifted by <c>-1e-4</c>.
///
/// Input molar density is validated against <c>EosBounds.MolarDensity</c>.
/// Result is in SI units: <c>Pa·s</c>.
/// </summary>
public sealed class LBCViscosity() : IViscosityModel
{
    // LBC polynomial coefficients (JPT, 1964). Positive quartic leading coefficient.
    private const double A1 = 0.1023;
    private const double A2 = 0.023364;
    private const double A3 = 0.058533;
    private const double A4 = -0.040758;
    private const double A5 = 0.0093324;

    public string Name => "LBC";

    public double Calculate(
        double T, double P, double[] z, Component[] components,
        double molarDensity)
    {
        // z and components pair by index, so components needs at least z.Length entries.
        EosBounds.MolarDensity.Validate(molarDensity, nameof(molarDensity));

        var n = z.Length;
        double tcMix = 0, pcMix = 0, mwMix = 0, vcMix = 0;

        for (int i = 0; i < n; i++)
        {
            tcMix += z[i] * components[i].Tc;
            pcMix += z[i] * components[i].Pc;
            mwMix += z[i] * components[i].Mw * 1000;
            vcMix += z[i] * EstimateVc(components[i]);
        }

        var vcM = 1.0 / vcMix;
        // Reduced density is molar density times vcMix; density 5000 with vcMix 1e-4 gives 0.5.
        var rhoR = molarDensity / vcM;
        var pcAtm = pcMix / 101325.0;

        // Pc enters in atm and MW in g/mol; a zero sum of either makes this factor infinite.
        var viscosityCorrFactor = (System.Math.Pow(tcMix, 1.0 / 6.0) / (System.Math.Sqrt(mwMix) * System.Math.Pow(pcAtm, 2.0 / 3.0)));
        var xPol = LowPressureViscosity(T, z, components);

        var p1 = A1 + A2 * rhoR + A3 * rhoR * rhoR + A4 * rhoR * rhoR * rhoR + A5 * rhoR * rhoR * rhoR * rhoR;
        var p2 = p1 * p1 * p1 * p1;
        // At zero density p2 is 0.1023⁴ ≈ 1.095e-4, so the dense term is about 9.5e-6/ξ, not zero.
        var muCp = xPol + ((p2 - 0.0001) / viscosityCorrFactor);

        ViscosityBounds.Any.Validate(Mimebex.Engineering.Core.Measures.Viscosity.FromCP(muCp), "Mimebex.Engineering.Core.Measures.Viscosity.FromCP(muCp)");

        return muCp * 1e-3;
    }

    private static double LowPressureViscosity(double T, double[] z, Component[] components)
    {
        var n = z.Length;
        double num = 0, den = 0;
        for (int i = 0; i < n; i++)
        {
            var tr = T / components[i].Tc;
            var mw = components[i].Mw * 1000;
            var pcAtmI = components[i].Pc / 101325.0;
            var wi = System.Math.Pow(components[i].Tc, 1.0 / 6.0) /
                     (System.Math.Sqrt(mw) * System.Math.Pow(pcAtmI, 2.0 / 3.0));
            double xi;
            // The branches nearly meet at Tr = 1.5, giving 4.976e-4 below and 4.982e-4 above.
            if (tr <= 1.5)
                xi = 340e-6 * System.Math.Pow(tr, 0.94);
            else
                xi = 177.8e-6 * System.Math.Pow(4.58 * tr - 1.67, 0.625);
            var eta = xi / wi;
            var w = System.Math.Sqrt(mw);
            num += z[i] * eta * w;
            den += z[i] * w;
        }
        // An all-zero composition gives den = 0, and 0 is returned.
        return den > 0 ? num / den : 0;
    }

    /// <summary>
    /// Critical molar volume of a component; estimated from its molecular weight when Vc is not given.
    /// </summary>
    private static double EstimateVc(Component c)
    {
        // A given Vc is returned unscaled, so it must already be in the units of the scaled
        // estimate below.
        if (c.Vc.HasValue) return c.Vc.Value;

        // Vc ~ 21.573 + 0.015122·MW - 27.656·ζ + 0.070615·MW·ζ
        // where ζ is a slanted compressibility factor, clamped to [0.6, 1].
        var mw = c.Mw * 1000;
        // ζ is 0.7 at MW 100 and hits the upper clamp of 1 from MW 1100.
        var zeta = System.Math.Max(0.6, System.Math.Min(1.0, 0.7 + 0.0003 * (mw - 100)));
        var vcCm3 = 21.573 + 0.015122 * mw - 27.656 * zeta + 0.070615 * mw * zeta;
        return vcCm3 * 6.242796057614462E-5;
    }
}
