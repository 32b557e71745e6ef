using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;
using Mimebex.Numerics;
using Mimebex.Numerics.RootFinding;

namespace Mimebex.Engineering.PVT.Correlations;

/// <summary>
/// Span–Wagner (1996) "A New Equation of State for CO₂ Covering the Fluid
/// Region from the Triple-Point Temperature to 1100 K at Pressures up to 800 MPa".
/// </summary>
/// <remarks>
/// <para><b>What the EoS is.</b> The Span–Wagner model is a Helmholtz free energy
/// equation of state for pure carbon dioxide, with a residual part Φ^r of 42 terms
/// (7 polynomial + 27 exponential + 5 Gaussian + 3 non-analytical) in the reduced
/// variables δ = ρ/ρ<sub>c</sub>, τ = T<sub>c</sub>/T.</para>
///
/// <para><b>Range bounds.</b> <c>T ∈ [216.592, 1100] K</c>;
/// <c>P ∈ [1 Pa, 800 MPa]</c>. Outside either bound the call throws.</para>
/// </remarks>
public static class Co2SpanWagner
{
    /// <summary>
    /// Critical temperature of CO₂: T<sub>c</sub> = 304.1282 K (≈ 87 °F).
    /// </summary>
    public const double CriticalTemperatureK = 304.1282;

    /// <summary>
    /// Critical pressure of CO₂: p<sub>c</sub> = 7.3773 MPa.
    /// </summary>
    public const double CriticalPressurePa = 7.3773e6;

    /// <summary>
    /// Critical density of CO₂: ρ<sub>c</sub> = 467.6 kg/m³.
    /// </summary>
    public const double CriticalDensityKgPerM3 = 467.6;

    /// <summary>
    /// Triple-point temperature of CO₂: T<sub>tp</sub> = 216.592 K.
    /// Below this temperature the EoS is outside its validity region.
    /// </summary>
    public const double TriplePointTemperatureK = 216.592;

    /// <summary>
    /// Specific gas constant of CO₂: R = 188.9241 J/(kg·K).
    /// </summary>
    public const double SpecificGasConstant = 188.9241;

    private const double MaxTemperatureK = 1100.0;

    private const double MaxPressurePa = 8.0e8;

    /// <summary>
    /// Temperature guard: <see cref="TriplePointTemperatureK"/> to 1100 K,
    /// inclusive.
    /// </summary>
    private static readonly MeasureBounds<Temperature> TemperatureWindow =
        new("CO2 Span–Wagner temperature", t => t.DegK, "K",
            TriplePointTemperatureK, MaxTemperatureK);

    /// <summary>
    /// Pressure guard: 1 Pa to 800 MPa. Inputs outside this window throw.
    /// </summary>
    private static readonly MeasureBounds<Pressure> PressureWindow =
        new("CO2 Span–Wagner pressure", p => p.Pa, "Pa", 1.0, MaxPressurePa);

    /// <summary>
    /// Upper density cap for the density solve: 1800 kg/m³.
    /// </summary>
    private const double MaxDensityKgPerM3 = 1800.0;

    // Span–Wagner residual coefficients (42 terms).
    private static readonly double[] NPoly = [
        0.38856823203161, 2.938547594274, -5.5867188534934, -0.76753199592477,
        0.31729005580416, 0.54803315897767, 0.12279411220335
    ];

    /// <summary>
    /// DPoly and TPoly pair index-for-index with NPoly. The loop runs to NPoly.Length, so both must
    /// be at least that long and in the same order.
    /// </summary>
    private static readonly int[] DPoly = [1, 1, 1, 1, 2, 2, 3];

    private static readonly double[] TPoly = [
        0.0, 0.75, 1.0, 2.0, 0.75, 2.0, 0.75
    ];

    private static readonly double[] NExp = [
        2.165896154322, 1.5841735109724, -0.23132705405503, 0.058116916431436,
        -0.55369137205382, 0.48946615909422, -0.024275739843501,
        0.062494790501678, -0.12175860225246, -0.37055685270086,
        -0.016775879700426, -0.11960736637987, -0.045619362508778,
        0.035612789270346, -0.0074427727132052, -0.0017395704902432,
        -0.021810121289527, 0.024332166559236, -0.037440133423463,
        0.14338715756878, -0.13491969083286, -0.02315122505348,
        0.012363125492901, 0.002105832197294, -0.00033958519026368,
        0.0055993651771592, -0.00030335118055646,
    ];

    /// <summary>
    /// DExp, TExp and CExp are indexed by the NExp loop, so each must hold 27 entries aligned with
    /// NExp.
    /// </summary>
    private static readonly int[] DExp = [
        1, 2, 4, 5, 5, 5, 6, 6, 6, 1, 1, 4, 4, 4, 7, 8, 2, 3, 3, 5, 5, 6, 7, 8,
        10, 4, 8,
    ];

    private static readonly double[] TExp = [
        1.5, 1.5, 2.5, 0.0, 1.5, 2.0, 0.0, 1.0, 2.0, 3.0, 6.0, 3.0, 6.0, 8.0,
        6.0, 0.0, 7.0, 12.0, 16.0, 22.0, 24.0, 16.0, 24.0, 8.0, 2.0, 28.0, 14.0,
    ];

    private static readonly int[] CExp = [
        1, 1, 1, 1, 1, 1, 1, 1, 1, 2, 2, 2, 2, 2, 2, 2, 3, 3, 3, 4, 4, 4, 4, 4,
        4, 5, 6,
    ];

    // Gaussian bell terms (n_i, d_i, t_i) and the (η, β, γ, ε) bell parameters.
    private static readonly double[] NGauss = [
        -0.21365488688320E3, 0.26641569149272E5, -0.24027212204557E5,
        -0.28341603423999E3, 0.21247284400179E3,
    ];

    /// <summary>
    /// All Gaussian parameter arrays are indexed by the NGauss loop and must keep its 5 entries
    /// aligned.
    /// </summary>
    private static readonly int[] DGauss = [2, 2, 2, 3, 3];

    private static readonly double[] TGauss = [1.0, 0.0, 1.0, 3.0, 3.0];

    private static readonly double[] EtaGauss = [25.0, 25.0, 25.0, 15.0, 20.0];

    private static readonly double[] BetaGauss = [325.0, 300.0, 300.0, 275.0, 275.0];

    private static readonly double[] GammaGauss = [1.16, 1.19, 1.19, 1.25, 1.22];

    private static readonly double[] EpsGauss = [1.0, 1.0, 1.0, 1.0, 1.0];

    // Non-analytical terms (n_i, a_i, b_i, β_i, A, B, C, D).
    private static readonly double[] NNa = [
        -0.66642276540751, 0.72608632349897, 0.055068668612842,
    ];

    /// <summary>
    /// All non-analytical parameter arrays are indexed by the NNa loop and must keep its 3 entries
    /// aligned.
    /// </summary>
    private static readonly double[] ANa = [3.5, 3.5, 3.0];

    private static readonly double[] BNa = [0.875, 0.925, 0.875];

    private static readonly double[] BetaNa = [0.3, 0.3, 0.3];

    private static readonly double[] BigANa = [0.7, 0.7, 0.7];

    private static readonly double[] BigBNa = [0.3, 0.3, 1.0];

    private static readonly double[] BigCNa = [10.0, 10.0, 12.5];

    private static readonly double[] BigDNa = [275.0, 275.0, 275.0];

    // Saturated-vapour-pressure coefficients: τ_sat(T) = 1 − T/T_c,
    // p_s = p_c · exp((T_c/T)·Σ n_i · τ_sat^t_i).
    private static readonly double[] PsatN = [
        -7.0602087, 1.9391218, -1.6463597, -3.2995634,
    ];

    private static readonly double[] PsatT = [1.0, 1.5, 2.0, 4.0];

    // Saturated-liquid-density coefficients: ρ_liq(T) = ρ_c · exp{Σ n_i · τ^t_i}, τ = 1 − T/T_c.
    private static readonly double[] RhoLiqN = [
        1.9245108, -0.62385555, -0.32731127, 0.39245142,
    ];

    private static readonly double[] RhoLiqT = [
        0.34, 0.5, 5.0 / 3.0, 11.0 / 6.0,
    ];

    // Saturated-vapour-density coefficients:
    // ln(ρ_vap/ρ_c) = Σ nv_i · τ^tv_i, τ = 1 − T/T_c.
    private static readonly double[] RhoVapN = {
        -1.7074879, -0.8227467, -4.6008549, -10.111178, -29.742252,
    };

    private static readonly double[] RhoVapT = {
        0.34, 0.5, 1.0, 7.0 / 3.0, 14.0 / 3.0,
    };

    /// <summary>
    /// Pressure of CO₂ at the given density and temperature, evaluated from the
    /// Span–Wagner residual Helmholtz energy. The formula is
    /// <c>P = ρ · R · T · (1 + δ·Φ^r_δ(δ, τ))</c> where
    /// <c>δ = ρ / ρ_c</c> and <c>τ = T_c / T</c>.
    /// </summary>
    /// <param name="density">Density, validated through <see cref="DensityBounds.Any"/>.</param>
    /// <param name="T">Temperature. Valid range: <c>[216.592, 1100] K</c> per
    /// the <see cref="TemperatureWindow"/> guard.</param>
    /// <returns>Pressure of CO₂ at <paramref name="density"/>/<paramref name="T"/>,
    /// validated against the <see cref="PressureWindow"/> guard.</returns>
    public static Pressure Pressure(Density density, Temperature T)
    {
        TemperatureWindow.Validate(T, "T");
        // Temperature is checked before density, so a call with both out of range reports the
        // temperature. A pressure outside 1 Pa..800 MPa throws on the result, not on the inputs.
        DensityBounds.Any.Validate(density, "density");
        var p = Mimebex.Engineering.Core.Measures.Pressure.FromPa(HelmholtzPressurePa(density.KgPerM3, T.DegK));
        PressureWindow.Validate(p, "result");
        return p;
    }

    /// <summary>
    /// Density of CO₂ at the given pressure and temperature, inverted from
    /// <see cref="Pressure(Density, Temperature)"/>.
    /// </summary>
    /// <param name="P">Pressure. Valid range: <c>[1 Pa, 800 MPa]</c> per
    /// <see cref="PressureWindow"/>.</param>
    /// <param name="T">Temperature. Valid range: <c>[216.592, 1100] K</c> per
    /// <see cref="TemperatureWindow"/>.</param>
    /// <returns>Density of CO₂ at T and P, in kg/m³.</returns>
    public static Density Density(Pressure P, Temperature T)
    {
        TemperatureWindow.Validate(T, "T");
        PressureWindow.Validate(P, "P");
        var result = Mimebex.Engineering.Core.Measures.Density.FromKgPerM3(InvertDensityKgPerM3(P.Pa, T.DegK));
        DensityBounds.Any.Validate(result, "result");
        return result;
    }

    /// <summary>
    /// Compressibility factor Z = p / (ρ·R·T) for CO₂ at T and P. Z = 1 is the
    /// ideal-gas baseline.
    /// </summary>
    public static GasCompressibilityFactor Z(Pressure P, Temperature T)
    {
        var rho = Density(P, T);
        // Z uses the density solve, so it throws the same range errors and ConvergenceException as
        // Density.
        return GasCompressibilityFactor.From(P.Pa / (rho.KgPerM3 * SpecificGasConstant * T.DegK));
    }

    private static double HelmholtzPressurePa(double rhoKgPerM3, double tK)
    {
        var delta = rhoKgPerM3 / CriticalDensityKgPerM3;
        var tau = CriticalTemperatureK / tK;
        // As δ tends to 0 the bracket tends to 1 and this reduces to the ideal-gas ρ·R·T. At ρ =
        // 467.6 kg/m³, δ = 1.
        return rhoKgPerM3 * SpecificGasConstant * tK * (1 + delta * ResidualAlphaDelta(delta, tau));
    }

    /// <summary>
    /// ∂α^r/∂δ at fixed τ, summed across the polynomial, exponential, Gaussian
    /// and non-analytical terms.
    /// </summary>
    private static double ResidualAlphaDelta(double delta, double tau)
    {
        var r = 0.0;
        for (var i = 0; i < NPoly.Length; i++)
        {
            r += NPoly[i] * DPoly[i] * Math.Pow(delta, DPoly[i] - 1) * Math.Pow(tau, TPoly[i]);
        }

        for (var i = 0; i < NExp.Length; i++)
        {
            var xp = Math.Pow(delta, CExp[i]);
            var ex = Math.Exp(-xp);
            // d/dδ[δ^d·exp(−δ^c)] = δ^(d−1)·exp(−δ^c)·(d − c·δ^c), so xp is reused for both the
            // exponential and the bracket.
            r += NExp[i] * Math.Pow(tau, TExp[i]) * ex
                 * Math.Pow(delta, DExp[i] - 1) * (DExp[i] - CExp[i] * xp);
        }

        for (var i = 0; i < NGauss.Length; i++)
        {
            var ge = Math.Exp(
                -EtaGauss[i] * (delta - EpsGauss[i]) * (delta - EpsGauss[i])
                - BetaGauss[i] * (tau - GammaGauss[i]) * (tau - GammaGauss[i]));
            // The last factor is the δ-derivative of δ^d·exp(−η(δ−ε)²), divided by
            // δ^(d−1)·exp(...).
            r += NGauss[i] * Math.Pow(delta, DGauss[i] - 1) * Math.Pow(tau, TGauss[i]) * ge
                 * (DGauss[i] - 2 * EtaGauss[i] * delta * (delta - EpsGauss[i]));
        }

        for (var i = 0; i < NNa.Length; i++)
        {
            var d1 = delta - 1.0;
            var d2 = d1 * d1;
            // With β = 0.3 the exponent 1/(2β) is 1/0.6 ≈ 1.667, so θ stays finite and smooth
            // through δ = 1.
            var th = 1.0 - tau + BigANa[i] * Math.Pow(d2, 1.0 / (2.0 * BetaNa[i]));
            var psi = th * th + BigBNa[i] * Math.Pow(d2, ANa[i]);
            var ePsi = Math.Exp(-BigCNa[i] * d2 - BigDNa[i] * (tau - 1.0) * (tau - 1.0));
            var dPsi = -2.0 * BigCNa[i] * d1 * ePsi;

            double dThDelta, dPsiDelta;
            // Both derivatives carry a factor d1 and tend to 0 as δ → 1, so they are set to 0
            // directly once (δ−1)² drops below 1e-30.
            if (d2 < 1e-30)
            {
                dThDelta = 0.0;
                dPsiDelta = 0.0;
            }
            else
            {
                dThDelta = BigANa[i] / BetaNa[i] * d1 * Math.Pow(d2, 1.0 / (2.0 * BetaNa[i]) - 1.0);
                dPsiDelta = 2.0 * th * dThDelta + 2.0 * ANa[i] * BigBNa[i] * d1 * Math.Pow(d2, ANa[i] - 1.0);
            }

            // At δ = 1 and τ = 1, Δ is 0. Since b − 1 is negative, Δ^(b−1) would be infinite and
            // multiply a zero derivative into NaN. The floor keeps the term finite.
            var pBase = Math.Max(psi, 1e-300);
            var pPow = Math.Pow(pBase, BNa[i]);
            var pPowM = Math.Pow(pBase, BNa[i] - 1.0);
            r += NNa[i] * (
                pPow * (ePsi + delta * dPsi)
                + BNa[i] * pPowM * dPsiDelta * delta * ePsi);
        }

        return r;
    }

    /// <summary>
    /// Saturation pressure of CO₂ from the Wagner-form ancillary. Returns Pa.
    /// </summary>
    private static double SaturationPressurePa(double tK)
    {
        // Here τ is 1 − T/Tc, not the Tc/T of the Helmholtz terms. Fractional powers of a negative
        // τ give NaN, so this is only called below Tc.
        var tau = 1.0 - tK / CriticalTemperatureK;
        double lnTerm = 0;
        for (var i = 0; i < PsatN.Length; i++)
        {
            lnTerm += PsatN[i] * Math.Pow(tau, PsatT[i]);
        }

        return CriticalPressurePa * Math.Exp(CriticalTemperatureK / tK * lnTerm);
    }

    /// <summary>
    /// Saturated-liquid density ancillary. Returns kg/m³.
    /// </summary>
    private static double SaturatedLiquidDensityKgPerM3(double tK)
    {
        // Same 1 − T/Tc variable, and likewise only called in the subcritical branch.
        var tau = 1.0 - tK / CriticalTemperatureK;
        double sum = 0;
        for (var i = 0; i < RhoLiqN.Length; i++)
        {
            sum += RhoLiqN[i] * Math.Pow(tau, RhoLiqT[i]);
        }

        return CriticalDensityKgPerM3 * Math.Exp(sum);
    }

    /// <summary>
    /// Saturated-vapour density ancillary. Returns kg/m³.
    /// </summary>
    private static double SaturatedVapourDensityKgPerM3(double tK)
    {
        // Same 1 − T/Tc variable. The result grows toward ρc as T approaches Tc.
        var tau = 1.0 - tK / CriticalTemperatureK;
        double sum = 0;
        for (var i = 0; i < RhoVapN.Length; i++)
        {
            sum += RhoVapN[i] * Math.Pow(tau, RhoVapT[i]);
        }

        return CriticalDensityKgPerM3 * Math.Exp(sum);
    }

    /// <summary>
    /// Inverts the <see cref="Pressure(Density, Temperature)"/> mapping for
    /// density given pressure and temperature. Picks a phase-aware anchor and
    /// bracket, tries Newton, polishes with a damped finite-difference Newton
    /// and falls back to bracketed root finding.
    /// </summary>
    private static double InvertDensityKgPerM3(double pPa, double tK)
    {
        // Anchor / bracket logic: pick an initial guess and physically
        // meaningful bracket to solve on.
        double bracketLow;
        double bracketHigh;

        // Ideal-gas estimate, floored at 1e-8 kg/m^3.
        var approxRho = Math.Max(pPa / (SpecificGasConstant * tK), 1e-8);

        bool tryLift;
        double startRho;

        if (tK < CriticalTemperatureK)
        {
            // Subcritical: compare with the saturation pressure to pick the
            // phase whose density root to bracket.
            var psat = SaturationPressurePa(tK);
            // A pressure exactly at psat is treated as liquid.
            if (pPa >= psat)
            {
                // Liquid side: start at the saturated-liquid density and
                // bracket from half of it up to the density cap.
                tryLift = true;
                startRho = SaturatedLiquidDensityKgPerM3(tK);
                bracketLow = 0.5 * startRho;
                bracketHigh = MaxDensityKgPerM3;
            }
            else
            {
                // Vapour side: anchor the initial guess to the vapour branch
                // and narrow the bracket so the solve converges on the vapour
                // root rather than a liquid-like one.
                var vapourApproxLowRho = Math.Min(
                    Math.Max(approxRho, 1e-6),
                    SaturatedVapourDensityKgPerM3(tK) * 1.2);
                tryLift = false;
                startRho = vapourApproxLowRho;
                bracketLow = 1e-6;
                // The upper vapour bracket is 5 × the start density, at least 50 kg/m³, never
                // above ρc. For example, a 2 kg/m³ start gives 50.
                bracketHigh = Math.Min(
                    CriticalDensityKgPerM3,
                    Math.Max(startRho * 5.0, 50.0));
            }
        }
        else
        {
            // Supercritical: P_sat doesn't apply. Initial guess is the
            // ideal-gas estimate, raised to at least 200 kg/m^3 above the
            // critical pressure.
            tryLift = false;
            startRho = approxRho;
            bracketLow = 1e-6;
            bracketHigh = MaxDensityKgPerM3;
            if (pPa > CriticalPressurePa)
            {
                startRho = Math.Max(startRho, 200.0);
            }
        }

        // The clamp keeps the anchor inside the bracket, since later clamps and the solver bounds
        // assume it starts there.
        var anchor = Math.Clamp(startRho, bracketLow, bracketHigh);
        if (tryLift)
        {
            // Move the anchor upward in 20 kg/m^3 steps until the EoS
            // pressure there is positive, for at most 40 steps.
            const int maxScanSteps = 40;
            for (var k = 0; k < maxScanSteps; k++)
            {
                if (HelmholtzPressurePa(anchor, tK) > 0)
                {
                    break;
                }

                // Once the anchor reaches bracketHigh it stops moving, and the remaining steps
                // re-check that same point.
                anchor = Math.Min(anchor + 20.0, bracketHigh);
            }

            // The lower bracket rises to 98% of the lifted anchor, so later clamps keep iterates
            // out of the densities scanned past.
            bracketLow = Math.Max(bracketLow, anchor * 0.98);
        }

        // Try a quick Newton first when no lift was needed. A failed Newton
        // leaves its last iterate as the anchor for the polish below.
        if (!tryLift)
        {
            var options = SolverOptions.HighPrecision;
            var newtonResult = Solver.FindRootNewton(
                rho => HelmholtzPressurePa(rho, tK) / pPa - 1.0,
                rho =>
                {
                    // The central-difference step is 1e-7 of ρ, floored at 1e-8 kg/m³ so that
                    // near-zero densities still get a nonzero step.
                    var h = Math.Max(1e-7 * rho, 1e-8);
                    return (((HelmholtzPressurePa(rho + h, tK) / pPa - 1.0) - (HelmholtzPressurePa(rho - h, tK) / pPa - 1.0)) / (2.0 * h));
                },
                anchor,
                bracketLow,
                bracketHigh,
                options);
            // A converged flag is accepted only with a relative residual below 1e-8. For example,
            // that is within 0.01 Pa of a 1 MPa target.
            if (newtonResult.Converged && Math.Abs(HelmholtzPressurePa(newtonResult.Value, tK) / pPa - 1.0) < 1e-8)
            {
                return newtonResult.Value;
            }

            anchor = newtonResult.Value;
        }

        // Polish with a damped finite-difference Newton on the relative
        // pressure residual.
        for (var k = 0; k < 80; k++)
        {
            var err = HelmholtzPressurePa(anchor, tK) / pPa - 1.0;
            // The polish aims for 1e-12 but still accepts 1e-8 after the loop.
            if (Math.Abs(err) < 1e-12)
            {
                return anchor;
            }

            var h = Math.Max(1e-7 * anchor, 1e-8);
            var slope = (((HelmholtzPressurePa(anchor + h, tK) / pPa - 1.0) - (HelmholtzPressurePa(anchor - h, tK) / pPa - 1.0)) / (2.0 * h));
            if (Math.Abs(slope) < 1e-30)
            {
                // A flat slope would make the step blow up, so polishing stops and falls through
                // to the residual check.
                break;
            }

            var step = err / slope;
            // On the liquid side a step moves at most 5% of the anchor, otherwise 50%. For
            // example, a liquid anchor at 900 kg/m³ moves at most 45 kg/m³.
            var maxStep = tryLift ? 0.05 * anchor : 0.5 * anchor;
            step = Math.Clamp(step, -maxStep, maxStep);
            anchor = Math.Clamp(anchor - step, bracketLow, bracketHigh);
        }

        if (Math.Abs(HelmholtzPressurePa(anchor, tK) / pPa - 1.0) < 1e-8)
        {
            return anchor;
        }

        // Bracketed fallback around the anchor (0.9..1.1 × the anchor
        // density), then over the full bracket.
        var bfLow = Math.Max(bracketLow, anchor * 0.9);
        var bfHigh = Math.Min(bracketHigh, anchor * 1.1);
        SolverException? bracketFail = null;
        try
        {
            var pairOptions = SolverOptions.HighPrecision;
            var pairResult = Solver.FindRoot(
                rho => HelmholtzPressurePa(rho, tK) / pPa - 1.0,
                bfLow,
                bfHigh,
                pairOptions);
            // Only a SolverException leads to the full-bracket attempt. An unconverged result
            // returned without throwing goes straight to the ConvergenceException.
            if (pairResult.Converged)
            {
                return pairResult.Value;
            }
        }
        catch (SolverException ex)
        {
            bracketFail = ex;
            try
            {
                var fallbackOptions = SolverOptions.HighPrecision;
                var fallbackResult = Solver.FindRoot(
                    rho => HelmholtzPressurePa(rho, tK) / pPa - 1.0,
                    bracketLow,
                    bracketHigh,
                    fallbackOptions);
                if (fallbackResult.Converged)
                {
                    return fallbackResult.Value;
                }
            }
            catch (SolverException ex2)
            {
                bracketFail = ex2;
                // Both bracket-around-anchor and full-range brackets failed.
            }
        }

        // The inner exception is the last SolverException caught, or null if no solve threw.
        throw new ConvergenceException(
            $"Span–Wagner density invert did not converge at T={tK} K, P={pPa} Pa.",
            bracketFail);
    }
}
