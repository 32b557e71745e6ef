/*
 * Estimates mixture viscosity by corresponding states, with methane as the reference fluid.
 * Pairwise mixing over every component pair gives the mixture pseudo-critical temperature and
 * pressure. A mixture molecular weight is formed from the weight-average and number-average
 * molecular weights. The state is mapped onto methane's reduced conditions, and the SRK model
 * built once in the constructor gives methane's density there. The density-dependent factors rm
 * and rm1 then shift the mapped state a second time, and methane's viscosity at that shifted state
 * is scaled back to the mixture.
 */
using System.Numerics;
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;
using Mimebex.Engineering.Thermodynamics.Abstractions;
using Mimebex.Engineering.Thermodynamics.Eos;
using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Thermodynamics.Properties.Viscosity;

/// <summary>
/// Pedersen-Fredenslund (1987) corresponding-states viscosity correlation.
/// Uses the SRK EoS for the methane reference fluid and its density. The SI density
/// is scaled by <c>1e-3</c> to the <c>kmol/m³</c> the reference correlation expects.
/// </summary>
public sealed class PedersenViscosity : IViscosityModel
{
    /// <summary>
    /// Reference densities are divided by this in rm, rm1 and consa to get reduced densities.
    /// </summary>
    private const double CritMolDens = 10.15; // kmol/m³

    // Reference SRK EoS for methane
    private readonly Mimebex.Engineering.Thermodynamics.Eos.CubicEoS _refEos;
    /// <summary>
    /// One-component methane mixture that is passed on every call to the reference EoS.
    /// </summary>
    private readonly Mixture _refMixture;

    // Fixed numeric constants from the Pedersen corresponding-states model.
    private static readonly double Tc0 = 190.564;
    /// <summary>
    /// Divided by 1e5 wherever a value in bar is needed.
    /// </summary>
    private static readonly double Pc0 = 4.5992e+006;    // Pa
    private static readonly double M0 = 16.043;
    /// <summary>
    /// Nine coefficients of the dilute-gas term, paired with the powers T^((i-3)/3) from T^-1 up to
    /// T^(5/3).
    /// </summary>
    private static readonly double[] GVcoef = [-209097.5, 264726.9, -147281.8, 47167.4, -9491.872, 1219.979, -96.27993, 4.274152, -0.08141531];
    /// <summary>
    /// Indices 0 and 3 form the outer exponential, 1 and 2 the density term with T^-1.5, and 4 to 6
    /// the term multiplied by the reduced-density offset.
    /// </summary>
    private static readonly double[] ViscRefJ =
    [
        -10.35060586,
        17.571599671,
        -3019.3918656,
        188.73011594,
        0.042903609488,
        145.29023444,
        6127.6818706
    ];

    /// <summary>
    /// These four constants enter only the term x4 in GetRefComponentViscosity.
    /// </summary>
    private const double VisRefA = 1.696985927;
    private const double VisRefB = -0.133372346;
    private const double VisRefC = 1.4;
    private const double VisRefF = 168.0;

    public PedersenViscosity()
    {
        _refEos = Eos.Builders.CubicEoSBuilder.SRK(["methane"]);
        var methane = ComponentDatabase.Get("methane");
        _refMixture = Mixture.FromFractions([methane], [1.0]);
    }

    public string Name => "Pedersen";

    public double Calculate(
        double T, double P, double[] z, Component[] components,
        double molarDensity)
    {
        var n = z.Length;

        // Estimate some parameters
        double tx1 = 0, dx1 = 0;
        for (int i = 0; i < n; i++)
        {
            for (int j = 0; j < n; j++)
            {
                // Each component's size term is (Tc / Pc in bar)^(1/3). Both sums weight the cube
                // of the pair's sum by zi·zj.
                var vi = System.Math.Pow(components[i].Tc / (components[i].Pc / 1e+5), 1.0 / 3.0);
                var vj = System.Math.Pow(components[j].Tc / (components[j].Pc / 1e+5), 1.0 / 3.0);
                var vv = z[i] * z[j] * System.Math.Pow(vi + vj, 3.0);
                tx1 += vv * System.Math.Sqrt(components[i].Tc * components[j].Tc);
                dx1 += vv;
            }
        }
        // Guards the divisions by dx1 below, for example when every fraction is zero.
        if (dx1 < 1e-10) return 0.0;

        // tcx1: mixture pseudo-critical pressure [bar]; pc0Mix: mixture pseudo-critical temperature [K]
        var tcx1 = 8.0 * tx1 / (dx1 * dx1);
        var pc0Mix = tx1 / dx1;
        var m1 = n * 0.0;
        // Mw is in kg/mol, so Mw²·1e6 is in (g/mol)², and m1/mxi is then the weight-average
        // molecular weight.
        for (var i = 0; i < n; i++) m1 += z[i] * components[i].Mw * components[i].Mw * 1E+06;
        var mxi = 0.0;
        for (var i = 0; i < n; i++) mxi += z[i] * components[i].Mw * 1000.0;
        // Mixture molecular weight from the weight- and number-average molecular weights
        var mwMix = mxi + 0.291 * (m1 / mxi - mxi);

        // Corresponding state of the methane reference fluid
        var temp = T * Tc0 / pc0Mix;
        // tcx1 is in bar, so it is scaled to Pa before the pressure is reduced.
        var pres = P * Pc0 / (tcx1 * 100000.0);

        // Uses the last root the EoS returns. When no root comes back, the whole viscosity is
        // zero.
        var result = _refEos.Z(temp, pres, _refMixture);
        if (result.Length == 0) return 0.0;
        // Molar volume Z·R·T/P in m³/mol.
        var refVol = result[^1] * 8.314462618 * temp / pres;
        var molarDensity0 = 1.0 / refVol * 0.001;   // mol/m³ → kmol/m³

        // rm grows with the reduced reference density and with the mixture molecular weight. rm1
        // has the same form for methane alone, so the ratio rm1/rm corrects the mapped state.
        var rm = 1 + 7.475E-05 * System.Math.Pow(molarDensity0 / CritMolDens, 4.265) * System.Math.Pow(mwMix, 0.8579);
        var rm1 = 1 + 0.0008374 * System.Math.Pow(molarDensity0 / CritMolDens, 4.265);
        var temp1 = T * Tc0 / pc0Mix * (rm1 / rm);
        var pres1 = P / 100000.0 * (Pc0 / 100000.0) / tcx1 * (rm1 / rm);

        // pres1 is in bar and is converted back to Pa for the EoS.
        var ref0 = GetRefComponentViscosity(temp1, pres1 * 100000.0);
        var x1 = ref0 * System.Math.Pow(pc0Mix / Tc0, -1.0 / 6.0) * System.Math.Pow(tcx1 / (Pc0 / 100000.0), 2.0 / 3.0) * System.Math.Pow(mwMix / M0, 0.5) * rm / rm1;
        return x1;
    }

    /// <summary>
    /// Viscosity of the methane reference fluid at the given temperature and pressure.
    /// </summary>
    private double GetRefComponentViscosity(double temp, double pres)
    {
        var result = _refEos.Z(temp, pres, _refMixture);
        if (result.Length == 0) return 0.0;
        var refVol = result[^1] * 8.314462618 * temp / pres;
        double molarDensity = 1.0 / refVol * 0.001;
        var consa = (molarDensity - CritMolDens) / CritMolDens;
        var sigma0 = molarDensity * M0 / 1000.0;
        double x6 = 0;
        for (int i = 0; i < GVcoef.Length; i++)
            x6 += GVcoef[i] * System.Math.Pow(temp, (i - 3) / 3.0);
        var x4 = (VisRefA + VisRefB * System.Math.Pow(VisRefC - System.Math.Log(temp / VisRefF), 2.0)) * sigma0;
        var x1 = System.Math.Pow(sigma0, 0.1) * (ViscRefJ[1] + ViscRefJ[2] / System.Math.Pow(temp, 1.5));
        var x2 = consa * System.Math.Pow(sigma0, 0.5) * (ViscRefJ[4] + ViscRefJ[5] / temp + ViscRefJ[6] / (temp * temp));
        var x3 = System.Math.Exp(x1 + x2);
        var x5 = System.Math.Exp(ViscRefJ[0] + ViscRefJ[3] / temp) * (x3 - 1.0);
        // The dilute-gas term, the first-density term and the dense-fluid term are summed and
        // divided by 1e7.
        return (x6 + x4 + x5) / 1e+7;
    }
}
