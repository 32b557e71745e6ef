using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Mimebex.Engineering.Thermodynamics.Eos;
using Mimebex.Engineering.Thermodynamics.Mixing;
using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Thermodynamics.Flash;

/// <summary>
/// Analytic assembler for the flash sensitivities of a cubic equation of state
/// with van der Waals mixing. It starts from a converged equilibrium's phase
/// compositions, K-values and vapor fraction and linearizes the equilibrium
/// conditions about that state. States it cannot handle are reported as not
/// applicable, so the caller can use another way to obtain the sensitivities.
/// </summary>
internal static class AnalyticFlashDerivatives
{
    /// <summary>Pivot magnitude below which the dense LU factorization is treated as singular.</summary>
    private const double SingularPivotTolerance = 1e-13;

    /// <summary>
    /// Magnitude of the cubic's derivative in Z below which a root is treated as
    /// degenerate, so no unique local sensitivity exists.
    /// </summary>
    private const double DegenerateRootTolerance = 1e-12;

    /// <summary>
    /// Molar gas constant R. T, P and the component a and b values must use units consistent with
    /// it.
    /// </summary>
    private const double GasConstant = 8.314462618;

    /// <summary>
    /// Assembles the exact <see cref="FlashJacobian"/> for <paramref name="eq"/>.
    /// Returns <see langword="false"/> when the mixing rule is not van der Waals,
    /// when the state is neither a converged two-phase result nor an identical-pack
    /// single-phase result, or when the result would not be finite.
    /// </summary>
    public static bool TryAssemble(FlashCalculator flash, double T, double P, PhaseEquilibrium eq, [NotNullWhen(true)] out FlashJacobian? jac)
    {
        // Set first so that every false return leaves the out value null.
        jac = null;

        // The phase derivatives below are derived for van der Waals mixing only.
        if (flash.EoS.MixingRule is not VanDerWaalsMixing)
        {
            return false;
        }

        // A two-phase result that has not converged falls through, and IsDegeneratePack rejects it
        // because it is two-phase.
        if (eq.IsTwoPhase && eq.Converged)
        {
            jac = AssembleTwoPhase(flash, T, P, eq);
        }
        else if (IsDegeneratePack(eq))
        {
            jac = AssembleSinglePhasePack(flash, T, P, eq);
        }

        // No NaN/Inf ever escapes this assembler.
        if (jac is not null && !AllFinite(jac))
        {
            jac = null;
        }

        return jac is not null;
    }

    private static bool IsDegeneratePack(PhaseEquilibrium eq)
    {
        // Only a converged single-phase result with zero iterations qualifies as a pack.
        if (eq.IsTwoPhase || eq.Iterations != 0 || !eq.Converged)
        {
            return false;
        }

        // Single-phase result whose liquid and vapor compositions are identical.
        var xs = eq.Liquid.Mixture.MoleFractionsArray;
        var ys = eq.Vapor.Mixture.MoleFractionsArray;
        for (int i = 0; i < xs.Length; i++)
        {
            // Exact equality with no tolerance, so any difference in the last bit rejects the
            // pack.
            if (xs[i] != ys[i]) return false;
        }

        return true;
    }

    /// <summary>
    /// Two-phase branch: linearizes the converged equilibrium conditions in
    /// ln K and the vapor fraction about the solved state, then solves for the
    /// pressure direction and for one direction per feed component.
    /// </summary>
    private static FlashJacobian? AssembleTwoPhase(FlashCalculator flash, double T, double P, PhaseEquilibrium eq)
    {
        var eos = flash.EoS;
        int n = eos.N;
        var z = flash.Feed.MoleFractionsArray;
        var x = eq.Liquid.Mixture.MoleFractionsArray;
        var y = eq.Vapor.Mixture.MoleFractionsArray;
        var K = eq.K;
        double v = eq.V;

        var a = new double[n];
        var b = new double[n];
        eos.FillComponentA(T, a);
        eos.FillComponentB(b);

        var liqD = PhaseDerivatives.Compute(eos, T, P, x, Phase.Liquid, a, b);
        var vapD = PhaseDerivatives.Compute(eos, T, P, y, Phase.Vapor, a, b);
        if (liqD is null || vapD is null)
        {
            // Degenerate root: this state is not reconstructable.
            return null;
        }

        // Derivatives of the phase compositions with respect to ln K_i (dxK, dyK)
        // and to the vapor fraction (dxV, dyV), with D_i = 1 + V(K_i - 1).
        var d = new double[n];
        var dxK = new double[n];
        var dyK = new double[n];
        var dxV = new double[n];
        var dyV = new double[n];
        for (int i = 0; i < n; i++)
        {
            // From x_i = z_i/d_i and y_i = K_i x_i; e.g. V = 0.4, K = 2.5 gives d = 1 + 0.4·1.5 =
            // 1.6, so x = z/1.6.
            d[i] = 1.0 + v * (K[i] - 1.0);
            dxK[i] = -x[i] * v * K[i] / d[i];
            dyK[i] = y[i] * (1.0 - v) / d[i];
            dxV[i] = -x[i] * (K[i] - 1.0) / d[i];
            dyV[i] = -y[i] * (K[i] - 1.0) / d[i];
        }

        int dim = n + 1;
        var lhs = new double[dim, dim];
        for (int i = 0; i < n; i++)
        {
            for (int j = 0; j < n; j++)
            {
                // Rows 0..n−1 linearize ln K_i − ln φ_L,i + ln φ_V,i = 0 in the unknowns ln K and
                // V.
                lhs[i, j] = (i == j ? 1.0 : 0.0) - liqD.DLnPhiDw[i, j] * dxK[j] + vapD.DLnPhiDw[i, j] * dyK[j];
            }

            double vSum = 0.0;
            for (int j = 0; j < n; j++)
            {
                vSum += -liqD.DLnPhiDw[i, j] * dxV[j] + vapD.DLnPhiDw[i, j] * dyV[j];
            }

            lhs[i, n] = vSum;
        }

        // Row n linearizes Σ z_j (K_j − 1)/d_j = 0. Its ln K_j derivative reduces to x_j K_j/d_j
        // and its V derivative to −Σ x_j (K_j − 1)²/d_j.
        for (int j = 0; j < n; j++)
        {
            lhs[n, j] = x[j] * K[j] / d[j];
        }

        double vEq = 0.0;
        for (int j = 0; j < n; j++)
        {
            vEq += -(K[j] - 1.0) * (K[j] - 1.0) * x[j] / d[j];
        }

        lhs[n, n] = vEq;

        // Factored once and reused for the pressure solve and all n composition solves.
        var lu = new DenseLu(lhs, dim);
        if (lu.IsSingular)
        {
            return null;
        }

        var result = CreateResultShell(eq, n, x, y);

        // --- PRESSURE forward sensitivities (feed fixed, T fixed) ---
        var pRhs = new double[dim];
        for (int i = 0; i < n; i++)
        {
            // Right side is −∂residual/∂P. Row n stays zero because that sum has no explicit
            // pressure dependence at fixed feed.
            pRhs[i] = liqD.DLnPhiDp[i] - vapD.DLnPhiDp[i];
        }

        pRhs[n] = 0.0;
        var pSol = lu.Solve(pRhs);

        var dxDp = new double[n];
        var dyDp = new double[n];
        PropagateDirection(n, K, d, dxK, dyK, dxV, dyV, pSol, null, dxDp, dyDp);

        result.DV_DP = pSol[n];
        for (int i = 0; i < n; i++)
        {
            result.DX_DP[i] = dxDp[i];
            result.DY_DP[i] = dyDp[i];
        }

        // Total derivative: the composition path through dx/dP plus the explicit pressure
        // dependence of Z.
        result.DZL_DP = Contract(liqD.DZDw, dxDp) + liqD.DZDp;
        result.DZV_DP = Contract(vapD.DZDw, dyDp) + vapD.DZDp;

        // --- COMPOSITION forward sensitivities: ONE solve per feed component ---
        var rhs = new double[dim];
        for (int c = 0; c < n; c++)
        {
            var dzC = new double[n];
            for (int i = 0; i < n; i++)
            {
                // Direction e_c − z sums to zero, so the feed stays normalized; e.g. z = (0.2,
                // 0.3, 0.5), c = 0 gives (0.8, −0.3, −0.5).
                dzC[i] = (i == c ? 1.0 : 0.0) - z[i];
            }

            for (int i = 0; i < n; i++)
            {
                double acc = 0.0;
                for (int j = 0; j < n; j++)
                {
                    // −∂residual/∂z at fixed ln K and V, using ∂x_j/∂z_j = 1/d_j and ∂y_j/∂z_j =
                    // K_j/d_j.
                    acc += (liqD.DLnPhiDw[i, j] / d[j] - vapD.DLnPhiDw[i, j] * K[j] / d[j]) * dzC[j];
                }

                rhs[i] = acc;
            }

            double eqAcc = 0.0;
            for (int j = 0; j < n; j++)
            {
                eqAcc += (K[j] - 1.0) / d[j] * dzC[j];
            }

            rhs[n] = -eqAcc;

            var sol = lu.Solve(rhs);

            var dx = new double[n];
            var dy = new double[n];
            PropagateDirection(n, K, d, dxK, dyK, dxV, dyV, sol, dzC, dx, dy);
            result.DV_DZ[c] = sol[n];
            for (int i = 0; i < n; i++)
            {
                result.DX_DZ[i, c] = dx[i];
                result.DY_DZ[i, c] = dy[i];
            }

            // There is no explicit term here: at fixed T and P, Z depends on the feed only through
            // the phase composition.
            result.DZL_DZ[c] = Contract(liqD.DZDw, dx);
            result.DZV_DZ[c] = Contract(vapD.DZDw, dy);
        }

        return result;
    }

    /// <summary>
    /// Turns a solution of the linearized system (changes of ln K in the first
    /// <paramref name="n"/> entries, change of the vapor fraction in the last)
    /// into changes of the liquid and vapor compositions. When a feed direction
    /// <paramref name="v"/> is given, its direct contribution is added.
    /// </summary>
    private static void PropagateDirection(int n, ImmutableArray<double> K, double[] d, double[] dxK, double[] dyK, double[] dxV, double[] dyV, double[] du, double[]? v, double[] dx, double[] dy)
    {
        double vSens = du[n];
        for (int i = 0; i < n; i++)
        {
            // Chain rule through ln K_i and V, using the coefficients filled in AssembleTwoPhase.
            double dwi = du[i] * dxK[i] + vSens * dxV[i];
            double dyi = du[i] * dyK[i] + vSens * dyV[i];
            if (v is not null)
            {
                // Direct feed effect at fixed ln K and V: x_i = z_i/d_i and y_i = K_i z_i/d_i.
                dwi += v[i] / d[i];
                dyi += K[i] * v[i] / d[i];
            }

            dx[i] = dwi;
            dy[i] = dyi;
        }
    }

    /// <summary>
    /// Single-phase identical-pack branch: both phases have the feed composition,
    /// so the sensitivities are the EoS gradients of the root pair at x = y = z.
    /// </summary>
    private static FlashJacobian? AssembleSinglePhasePack(FlashCalculator flash, double T, double P, PhaseEquilibrium eq)
    {
        var eos = flash.EoS;
        int n = eos.N;
        var z = flash.Feed.MoleFractionsArray;

        var a = new double[n];
        var b = new double[n];
        eos.FillComponentA(T, a);
        eos.FillComponentB(b);

        var g = DimensionlessGroups.Build(eos, T, P, z, a, b);

        // Z is recomputed from the feed here; the root count is not used.
        CubicRoots.FindZRootPair(eos.Equation.U, eos.Equation.W, g.BigA, g.BigB, out double zL, out double zV, out int _);

        if (!TryZDerivatives(eos, P, zL, g, out var dZLdw, out double dZLdp)
            || !TryZDerivatives(eos, P, zV, g, out var dZVdw, out double dZVdp))
        {
            return null;
        }

        // The V and composition pressure derivatives are not set on this path.
        var result = CreateResultShell(eq, n, z, z);

        result.DZL_DP = dZLdp;
        result.DZV_DP = dZVdp;

        double contractL = 0.0;
        double contractV = 0.0;
        for (int c = 0; c < n; c++)
        {
            // Σ dZ/dw_c z_c is subtracted below, so each entry is the gradient along e_c − z.
            contractL += dZLdw[c] * z[c];
            contractV += dZVdw[c] * z[c];
        }

        for (int c = 0; c < n; c++)
        {
            for (int i = 0; i < n; i++)
            {
                // Δx=Δy=Δz: d(x_i)/dz_j = (δ_ij − z_i).
                double dxdz = (i == c ? 1.0 : 0.0) - z[i];
                result.DX_DZ[i, c] = dxdz;
                result.DY_DZ[i, c] = dxdz;
            }

            result.DZL_DZ[c] = dZLdw[c] - contractL;
            result.DZV_DZ[c] = dZVdw[c] - contractV;
        }

        return result;
    }

    private static FlashJacobian CreateResultShell(PhaseEquilibrium eq, int n, double[] x, double[] y)
    {
        return new FlashJacobian(n)
        {
            V = eq.V,
            X = (double[])x.Clone(),
            Y = (double[])y.Clone(),
            ZL = eq.Liquid.Z,
            ZV = eq.Vapor.Z,
            DX_DP = new double[n],
            DY_DP = new double[n],
            DV_DZ = new double[n],
            DX_DZ = new double[n, n],
            DY_DZ = new double[n, n],
            DZL_DZ = new double[n],
            DZV_DZ = new double[n],
        };
    }

    private static double Contract(double[] dZdw, double[] dw)
    {
        double sum = 0.0;
        // dZdw must be at least as long as dw.
        for (int i = 0; i < dw.Length; i++)
        {
            sum += dZdw[i] * dw[i];
        }

        return sum;
    }

    private static bool AllFinite(FlashJacobian jac)
    {
        if (!double.IsFinite(jac.DV_DP) || !double.IsFinite(jac.DZL_DP) || !double.IsFinite(jac.DZV_DP))
        {
            return false;
        }

        int n = jac.N;
        for (int i = 0; i < n; i++)
        {
            if (!double.IsFinite(jac.DX_DP[i]) || !double.IsFinite(jac.DY_DP[i]) || !double.IsFinite(jac.DV_DZ[i])
                || !double.IsFinite(jac.DZL_DZ[i]) || !double.IsFinite(jac.DZV_DZ[i]))
            {
                return false;
            }

            for (int j = 0; j < n; j++)
            {
                if (!double.IsFinite(jac.DX_DZ[i, j]) || !double.IsFinite(jac.DY_DZ[i, j]))
                {
                    return false;
                }
            }
        }

        return true;
    }

    private sealed class DimensionlessGroups
    {
        /// <summary>Dimensionless pair attraction terms; Σ x_i x_j A_ij is <see cref="BigA"/>.</summary>
        public required double[,] Aij { get; init; }

        /// <summary>Dimensionless co-volumes b_i·P/(R·T).</summary>
        public required double[] Bi { get; init; }

        /// <summary>Σ_j x_j A_ij per component, as filled by <see cref="VanDerWaalsMixing.FillAij"/>.</summary>
        public required double[] S { get; init; }

        public required double BigA { get; init; }

        public required double BigB { get; init; }

        public static DimensionlessGroups Build(CubicEoS eos, double T, double P, double[] w, double[] a, double[] b)
        {
            int n = eos.N;

            // A composition of another length than the EoS describes a different fluid.
            if (w.Length != n)
            {
                // This escapes TryAssemble as an exception rather than a false return.
                throw new ArgumentException(
                    $"Equilibrium composition has {w.Length} component(s) but the EoS has {n} — " +
                    $"the flash result and the EoS must describe the same fluid.");
            }

            double r = GasConstant;
            double rT = r * T;
            double rT2 = rT * rT;
            double rhoClassicalPerKpa = P / rT2;
            double invRT = P / rT;

            var aDim = new double[n];
            for (int i = 0; i < n; i++)
            {
                // A and B both scale linearly with P; TryZDerivatives relies on this for dZ/dP.
                aDim[i] = a[i] * rhoClassicalPerKpa;
            }

            var aij = new double[n, n];
            var s = new double[n];
            // For BigA = Σ x_i x_j A_ij, ∂BigA/∂w_c is 2·S_c, as used in TryZDerivatives.
            VanDerWaalsMixing.FillAij(aDim, eos.Kij, w, aij, s, out double bigA);

            var bi = new double[n];
            double bigB = 0.0;
            for (int i = 0; i < n; i++)
            {
                bi[i] = b[i] * invRT;
                bigB += w[i] * bi[i];
            }

            return new DimensionlessGroups { Aij = aij, Bi = bi, S = s, BigA = bigA, BigB = bigB };
        }
    }

    /// <summary>
    /// Derivatives of ln φ_i with respect to composition and pressure, and of Z,
    /// for one phase of a cubic equation of state.
    /// </summary>
    internal sealed class PhaseDerivatives
    {
        /// <summary>dln φ/dw — composition derivatives of the log fugacity coefficients.</summary>
        public required double[,] DLnPhiDw { get; init; }

        /// <summary>dln φ_i/dP, per component.</summary>
        public required double[] DLnPhiDp { get; init; }

        /// <summary>dZ/dw_j at this phase's Z, per component j.</summary>
        public required double[] DZDw { get; init; }

        public required double DZDp { get; init; }

        /// <summary>
        /// Null when the phase's root is degenerate, so no unique local
        /// sensitivity exists there.
        /// </summary>
        public static PhaseDerivatives? Compute(CubicEoS eos, double T, double P, double[] w, Phase phase, double[] a, double[] b)
        {
            int n = eos.N;
            double u = eos.Equation.U;
            double wEos = eos.Equation.W;
            // delta1 and delta2 are the roots of δ² − uδ + w = 0. If u² − 4w is not positive, the
            // results become non-finite and TryAssemble returns false.
            double discriminantSqrt = Math.Sqrt(u * u - 4.0 * wEos);
            double delta1 = (u + discriminantSqrt) / 2.0;
            double delta2 = (u - discriminantSqrt) / 2.0;

            var groups = DimensionlessGroups.Build(eos, T, P, w, a, b);
            double bigA = groups.BigA;
            double bigB = groups.BigB;
            var cA = groups.S;
            var bi = groups.Bi;

            CubicRoots.FindZRootPair(u, wEos, bigA, bigB, out double zLiquid, out double zVapor, out int _);
            // Z comes from this phase's own composition, not from the stored equilibrium Z.
            double z = phase == Phase.Liquid ? zLiquid : zVapor;

            if (!TryZDerivatives(eos, P, z, groups, out var dZ, out double dZDp))
            {
                return null;
            }

            double zpb = z + delta2 * bigB;
            double zpb1 = z + delta1 * bigB;
            // Requires (Z + δ2·B)/(Z + δ1·B) > 0; otherwise the log is NaN and the result is
            // rejected.
            double lnFraction = Math.Log(zpb / zpb1);

            double bigSigma = bigA / (discriminantSqrt * bigB) * lnFraction;
            double bigSigmaW = bigA / bigB;

            var psiCoef = new double[n];
            for (int j = 0; j < n; j++)
            {
                psiCoef[j] = 2.0 / bigA * cA[j] - bi[j] / bigB;
            }

            var jac = new double[n, n];
            for (int i = 0; i < n; i++)
            {
                double dzI = dZ[i];
                double bi_i = bi[i];

                double dLnP_dw_i = (dzI + delta2 * bi_i) / zpb - (dzI + delta1 * bi_i) / zpb1;

                double dpsi_dw_i = ((2.0 * cA[i] / bigB - bigA * bi_i / (bigB * bigB)) * lnFraction + bigSigmaW * dLnP_dw_i) / discriminantSqrt;

                for (int j = 0; j < n; j++)
                {
                    double dLnPhi_dw_j = -(dzI - bi_i) / (z - bigB)
                        + bi[j] / bigB * dzI
                        - bi[j] * (z - 1.0) * bi_i / (bigB * bigB);

                    double dCoef_dw_j = 2.0 / bigA * groups.Aij[j, i] - 4.0 * cA[j] * cA[i] / (bigA * bigA)
                        + bi[j] * bi_i / (bigB * bigB);

                    jac[j, i] = dLnPhi_dw_j + dpsi_dw_i * psiCoef[j] + bigSigma * dCoef_dw_j;
                }
            }

            double bigSigmaP = bigB / P;
            // lnFractionP holds dZ/dP and bigSigmaP holds dB/dP = B/P.
            double lnFractionP = dZDp;
            double dZterm = (lnFractionP + delta2 * bigSigmaP) / zpb - (lnFractionP + delta1 * bigSigmaP) / zpb1;
            double dpsiDp = bigSigmaW * dZterm / discriminantSqrt;

            var dLnDp = new double[n];
            for (int i = 0; i < n; i++)
            {
                double thetaPart = bi[i] / P;
                double dLnF_phase = -(lnFractionP - bigSigmaP) / (z - bigB)
                    + (thetaPart / bigB - bi[i] * bigSigmaP / (bigB * bigB)) * (z - 1.0)
                    + bi[i] / bigB * lnFractionP;

                dLnDp[i] = dLnF_phase + dpsiDp * psiCoef[i];
            }

            double[]? shift = eos.ComponentShift;
            if (shift is not null)
            {
                for (int i = 0; i < n; i++)
                {
                    // A per-component shift adds a term linear in P to ln φ_i with slope
                    // −shift_i/(R·T). Only the pressure derivative changes.
                    dLnDp[i] -= shift[i] / (GasConstant * T);
                }
            }

            return new PhaseDerivatives { DLnPhiDw = jac, DLnPhiDp = dLnDp, DZDw = dZ, DZDp = dZDp };
        }
    }

    /// <summary>
    /// dZ/dw and dZ/dP at a root Z of the cubic, from the implicit dependence of
    /// Z on the dimensionless groups A and B.
    /// </summary>
    private static bool TryZDerivatives(CubicEoS eos, double P, double Z, DimensionlessGroups g, out double[] dZdw, out double dZdp)
    {
        int n = eos.N;
        dZdw = new double[n];
        dZdp = 0.0;

        // dZdw_c = ∂Z/∂A·2S_c + ∂Z/∂B·B_c, the chain rule through the mixing sums.
        if (!TryZSensitivities(eos.Equation.U, eos.Equation.W, Z, g.BigA, g.BigB, out double invJA, out double invJB))
        {
            return false;
        }

        for (int c = 0; c < n; c++)
        {
            dZdw[c] = invJA * (2.0 * g.S[c]) + invJB * g.Bi[c];
        }

        // Because A and B are proportional to P, ∂A/∂P = A/P and ∂B/∂P = B/P. P must be nonzero.
        dZdp = (invJA * g.BigA + invJB * g.BigB) / P;
        return true;
    }

    /// <summary>
    /// ∂Z/∂A and ∂Z/∂B at a root of the cubic F(A,B,Z) = Z³ + pZ² + qZ + r = 0,
    /// by the implicit function theorem. Returns false when ∂F/∂Z is too small.
    /// </summary>
    private static bool TryZSensitivities(double u, double wEos, double Z, double bigA, double bigB, out double dZdA, out double dZdB)
    {
        var (p, q, _) = CubicRoots.Coefficients(u, wEos, bigA, bigB);

        double dF_dZ = 3.0 * Z * Z + 2.0 * p * Z + q;
        // Near a double root ∂F/∂Z tends to zero, and the implicit derivatives would blow up.
        if (Math.Abs(dF_dZ) < DegenerateRootTolerance)
        {
            dZdA = dZdB = 0.0;
            return false;
        }

        double dZ = Z - bigB;

        double m = u - 1.0;
        double e = 2.0 * wEos * bigB - u - 2.0 * u * bigB;
        double f = -(bigA + 2.0 * wEos * bigB + 3.0 * wEos * bigB * bigB);
        double dZdBraw = m * Z * Z + e * Z + f;

        // Implicit function theorem, dZ/dA = −(∂F/∂A)/(∂F/∂Z) with ∂F/∂A = Z − B; dZdBraw plays
        // the role of ∂F/∂B.
        dZdA = -dZ / dF_dZ;
        dZdB = -dZdBraw / dF_dZ;
        return true;
    }

    private sealed class DenseLu
    {
        private readonly double[,] _lu;
        private readonly int[] _piv;
        private readonly int _n;

        public bool IsSingular { get; }

        public DenseLu(double[,] a, int n)
        {
            _n = n;
            // Works on a copy, so the caller's matrix is left unchanged.
            _lu = (double[,])a.Clone();
            _piv = new int[n];
            for (int i = 0; i < n; i++)
            {
                _piv[i] = i;
            }

            for (int k = 0; k < n; k++)
            {
                int p = k;
                double max = Math.Abs(_lu[k, k]);
                for (int i = k + 1; i < n; i++)
                {
                    double abs = Math.Abs(_lu[i, k]);
                    if (abs > max) { max = abs; p = i; }
                }

                // This is an absolute threshold, unscaled by the matrix magnitude. On early return
                // the factorization is incomplete, so Solve must not be called.
                if (max < SingularPivotTolerance)
                {
                    IsSingular = true;
                    return;
                }

                if (p != k)
                {
                    // Swaps whole rows, including multipliers already stored below the diagonal,
                    // so L stays consistent with the permutation in _piv.
                    for (int j = 0; j < n; j++)
                    {
                        (_lu[k, j], _lu[p, j]) = (_lu[p, j], _lu[k, j]);
                    }

                    (_piv[k], _piv[p]) = (_piv[p], _piv[k]);
                }

                double diag = _lu[k, k];
                for (int i = k + 1; i < n; i++)
                {
                    double factor = _lu[i, k] / diag;
                    // The unit-lower multiplier is stored in place of the eliminated entry.
                    _lu[i, k] = factor;
                    for (int j = k + 1; j < n; j++)
                    {
                        _lu[i, j] -= factor * _lu[k, j];
                    }
                }
            }
        }

        public double[] Solve(double[] b)
        {
            var y = new double[_n];
            for (int i = 0; i < _n; i++)
            {
                // The row permutation recorded in _piv is applied to b before the forward
                // substitution.
                double s = b[_piv[i]];
                for (int j = 0; j < i; j++)
                {
                    s -= _lu[i, j] * y[j];
                }

                y[i] = s;
            }

            var x = new double[_n];
            for (int i = _n - 1; i >= 0; i--)
            {
                double s = y[i];
                for (int j = i + 1; j < _n; j++)
                {
                    s -= _lu[i, j] * x[j];
                }

                // The divisor is a pivot that passed the tolerance, so it is nonzero.
                x[i] = s / _lu[i, i];
            }

            return x;
        }
    }
}
