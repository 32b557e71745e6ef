/*
 * Evaluates a sum α(δ, τ) built from four families of terms: power-exponential, Gaussian bell,
 * GERG-2008 style and non-analytic. It also returns the δ- and τ-scaled first and second
 * derivatives of that sum. The constructor turns raw coefficient rows into read-only term records
 * and builds a table of distinct δ exponents, so Evaluate raises δ to each one only once. Evaluate
 * runs the three exponential-type families through Accumulate into one shared DerivativeSum, then
 * adds each non-analytic term, which NonAnalytic computes separately.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
namespace Mimebex.Engineering.Thermodynamics.Helmholtz;
internal sealed class MultiparameterTerms
{
    private readonly ExponentialTerm[] _exponential;
    private readonly GaussianTerm[] _gaussian;
    private readonly GergTerm[] _gerg;
    private readonly NonAnalyticTerm[] _nonAnalytic;
    /// <summary>
    /// Distinct nonzero exponents l from the exponential rows, in order of first appearance;
    /// Evaluate fills one δ^l per entry.
    /// </summary>
    private readonly double[] _deltaExponents;
    /// <summary>
    /// For each exponential row, the slot in _deltaExponents that holds its l, or -1 when l is
    /// zero.
    /// </summary>
    private readonly int[] _exponentialPowerIndex;
    /// <summary>
    /// Rows are read by position, so a row shorter than its family needs (5 exponential, 7 Gaussian
    /// or GERG, 8 non-analytic) throws IndexOutOfRangeException; extra entries are ignored.
    /// </summary>
    public MultiparameterTerms(double[][] exponential,double[][] gaussian,double[][] gerg,double[][] nonAnalytic)
    {
        _exponential = new ExponentialTerm[exponential.Length];
        _gaussian = new GaussianTerm[gaussian.Length];
        _gerg = new GergTerm[gerg.Length];
        _nonAnalytic = new NonAnalyticTerm[nonAnalytic.Length];
        for (int i = 0; i < exponential.Length; i++)
        {
            double[] row = exponential[i];
            _exponential[i] = new ExponentialTerm(row[0], row[1], row[2], row[3], row[4]);
        }
        for (int j = 0; j < gaussian.Length; j++)
        {
            double[] row = gaussian[j];
            _gaussian[j] = new GaussianTerm(row[0], row[1], row[2], row[3], row[4], row[5], row[6]);
        }
        for (int k = 0; k < gerg.Length; k++)
        {
            double[] row = gerg[k];
            _gerg[k] = new GergTerm(row[0], row[1], row[2], row[3], row[4], row[5], row[6]);
        }
        for (int l = 0; l < nonAnalytic.Length; l++)
        {
            double[] row = nonAnalytic[l];
            double beta = row[3];
            // The β reciprocals used by NonAnalytic are computed here once per term instead of on
            // every evaluation.
            _nonAnalytic[l] = new NonAnalyticTerm(row[0], row[1], row[2], beta, row[4], row[5], row[6], row[7], 1.0 / (2.0 * beta), 2.0 / beta, 4.0 / beta, Math.Pow(1.0 / beta, 2.0));
        }
        List<double> exponents = new List<double>();
        _exponentialPowerIndex = new int[exponential.Length];
        for (int m = 0; m < exponential.Length; m++)
        {
            double exponent = exponential[m][3];
            if (exponent == 0.0)
            {
                _exponentialPowerIndex[m] = -1;
                continue;
            }
            // Exponents are matched by exact double equality, so two rows with l = 2 share one
            // slot and δ² is computed once.
            int index = exponents.IndexOf(exponent);
            if (index < 0)
            {
                index = exponents.Count;
                exponents.Add(exponent);
            }
            _exponentialPowerIndex[m] = index;
        }
        _deltaExponents = exponents.ToArray();
    }
    /// <summary>
    /// The sum of every term at (δ, τ) with its scaled derivatives (δ·∂α/∂δ, δ²·∂²α/∂δ², τ·∂α/∂τ,
    /// τ²·∂²α/∂τ², δτ·∂²α/∂δ∂τ). <paramref name="lnDelta"/> and <paramref name="lnTau"/> are ln δ and
    /// ln τ, taken once by the caller.
    /// </summary>
    public ReducedDerivatives Evaluate(double delta, double tau, double lnDelta, double lnTau)
    {
        var sum = new DerivativeSum();
        // δ^l is taken once per distinct exponent.
        Span<double> deltaPowers = _deltaExponents.Length <= 64 ? stackalloc double[_deltaExponents.Length] : new double[_deltaExponents.Length];
        for (int k = 0; k < _deltaExponents.Length; k++)
            deltaPowers[k] = Math.Exp(_deltaExponents[k] * lnDelta);
        // n·δ^d·τ^t·exp(−g·δ^l); a row with l = 0 has no exponential.
        for (int i = 0; i < _exponential.Length; i++)
        {
            ref readonly ExponentialTerm term = ref _exponential[i];
            // The work is done in log space: power is ln of δ^d·τ^t·exp(−g·δ^l), and gDelta is δ
            // times its δ-derivative. Example with d = 1, l = 2, g = 1 at δ = 1: gDeltaL = 1,
            // gDelta = −1 and deltaGDelta = −4, so Accumulate gives δ²∂²/∂δ² = f·(1 + 1 − 4) =
            // −2f.
            double power = term.D * lnDelta + term.T * lnTau;
            double gDelta = term.D;
            double deltaGDelta = 0.0;
            int index = _exponentialPowerIndex[i];
            if (index >= 0)
            {
                double gDeltaL = term.G * deltaPowers[index];
                power -= gDeltaL;
                gDelta -= term.L * gDeltaL;
                deltaGDelta = -term.L * term.L * gDeltaL;
            }
            Accumulate(term.N * Math.Exp(power), gDelta, deltaGDelta, term.T, 0.0, ref sum);
        }
        // n·δ^d·τ^t·exp(−η(δ−ε)² − β(τ−γ)²).
        for (int j = 0; j < _gaussian.Length; j++)
        {
            ref readonly GaussianTerm term = ref _gaussian[j];
            // gDelta is d − 2ηδ(δ−ε), and deltaGDelta, δ times its δ-derivative, is −2ηδ(2δ−ε);
            // the τ side mirrors this with β and γ.
            double dd = delta - term.Epsilon;
            double dt = tau - term.Gamma;
            double f = term.N * Math.Exp(term.D * lnDelta + term.T * lnTau - term.Eta * dd * dd - term.Beta * dt * dt);
            Accumulate(f,
                term.D - 2.0 * term.Eta * delta * dd, -2.0 * term.Eta * delta * (2.0 * delta - term.Epsilon),
                term.T - 2.0 * term.Beta * tau * dt, -2.0 * term.Beta * tau * (2.0 * tau - term.Gamma),
                ref sum);
        }
        // GERG-2008 form: n·δ^d·τ^t·exp(−η(δ−ε)² − β(δ−γ)).
        for (int k = 0; k < _gerg.Length; k++)
        {
            ref readonly GergTerm term = ref _gerg[k];
            double dd = delta - term.Epsilon;
            // Unlike the Gaussian family, β multiplies (δ−γ) linearly, adding −βδ to both δ
            // factors. τ enters only through τ^t, so its second-order factor is 0.
            double f = term.N * Math.Exp(term.D * lnDelta + term.T * lnTau - term.Eta * dd * dd - term.Beta * (delta - term.Gamma));
            Accumulate(f,
                term.D - 2.0 * term.Eta * delta * dd - term.Beta * delta,
                -2.0 * term.Eta * delta * (2.0 * delta - term.Epsilon) - term.Beta * delta,
                term.T, 0.0, ref sum);
        }
        // Analytic terms are summed in the mutable accumulator first; non-analytic terms are added
        // afterwards through ReducedDerivatives.Add.
        var result = new ReducedDerivatives(sum.value, sum.deltaA, sum.delta2A, sum.tauA, sum.tau2A, sum.deltaTauA);
        for (int l = 0; l < _nonAnalytic.Length; l++)
            result = result.Add(NonAnalytic(in _nonAnalytic[l], delta, tau), 1.0);
        return result;
    }
    /// <summary>
    /// Computes n·Δ^b·δ·ψ, where θ = (1−τ) + ACap·((δ−1)²)^(1/(2β)), Δ = θ² + BCap·((δ−1)²)^a and ψ
    /// = exp(−C(δ−1)² − D(τ−1)²). Each factor is differentiated by hand and combined with the
    /// product and chain rules.
    /// </summary>
    private static ReducedDerivatives NonAnalytic(in NonAnalyticTerm term, double delta, double tau)
    {
        double coefficient = term.N;
        double a = term.A;
        double b = term.B;
        double _ = term.Beta;
        double aCap = term.ACap;
        double bCap = term.BCap;
        double c = term.C;
        double d = term.D;
        double oneOverTwoBeta = term.OneOverTwoBeta;
        double twoOverBeta = term.TwoOverBeta;
        double fourOverBeta = term.FourOverBeta;
        // At δ = 1 the second derivative of Δ divides by δ−1 and raises (δ−1)² to exponents that
        // can be negative. So a δ within 1e-12 of 1 is moved to 1 + 1e-12, and all returned values
        // are taken at that shifted δ.
        if (Math.Abs(delta - 1.0) < 1e-12)
        {
            delta = 1.000000000001;
        }
        double deltaMinusOne = delta - 1.0;
        double tauMinusOne = tau - 1.0;
        double deltaMinusOneSquared = deltaMinusOne * deltaMinusOne;
        double theta = 1.0 - tau + aCap * Math.Pow(deltaMinusOneSquared, oneOverTwoBeta);
        double distance = theta * theta + bCap * Math.Pow(deltaMinusOneSquared, a);
        double psi = Math.Exp(-c * deltaMinusOneSquared - d * tauMinusOne * tauMinusOne);
        double thetaPower = Math.Pow(deltaMinusOneSquared, oneOverTwoBeta - 1.0);
        // dΔ/dδ is written as (δ−1) times a bracket, so the next line can divide that factor back
        // out.
        double dDistanceDDelta = deltaMinusOne * (aCap * theta * twoOverBeta * thetaPower + 2.0 * bCap * a * Math.Pow(deltaMinusOneSquared, a - 1.0));
        double d2DistanceDDelta2 = dDistanceDDelta / deltaMinusOne + deltaMinusOneSquared * (4.0 * bCap * a * (a - 1.0) * Math.Pow(deltaMinusOneSquared, a - 2.0) + 2.0 * aCap * aCap * term.PowOneOverBetaSquared * Math.Pow(thetaPower, 2.0) + aCap * theta * fourOverBeta * (oneOverTwoBeta - 1.0) * Math.Pow(deltaMinusOneSquared, oneOverTwoBeta - 2.0));
        // Derivatives of Δ^b follow from Δ's own by the chain rule, d(Δ^b) = b·Δ^(b−1)·dΔ, with
        // ∂Δ/∂τ = −2θ on the τ side.
        double distanceB = Math.Pow(distance, b);
        double distanceBMinusOne = Math.Pow(distance, b - 1.0);
        double distanceBMinusTwo = Math.Pow(distance, b - 2.0);
        double dDistanceBDDelta = b * distanceBMinusOne * dDistanceDDelta;
        double d2DistanceBDDelta2 = b * (distanceBMinusOne * d2DistanceDDelta2 + (b - 1.0) * distanceBMinusTwo * dDistanceDDelta * dDistanceDDelta);
        double dDistanceBDTau = -2.0 * theta * b * distanceBMinusOne;
        double d2DistanceBDTau2 = 2.0 * b * distanceBMinusOne + 4.0 * theta * theta * b * (b - 1.0) * distanceBMinusTwo;
        double d2DistanceBDDeltaDTau = -aCap * b * twoOverBeta * distanceBMinusOne * deltaMinusOne * thetaPower - 2.0 * theta * b * (b - 1.0) * distanceBMinusTwo * dDistanceDDelta;
        // Each ψ derivative is ψ times a polynomial in (δ−1) or (τ−1); the mixed one is
        // 4CD(δ−1)(τ−1)ψ.
        double dPsiDDelta = -2.0 * c * deltaMinusOne * psi;
        double d2PsiDDelta2 = (2.0 * c * deltaMinusOneSquared - 1.0) * 2.0 * c * psi;
        double dPsiDTau = -2.0 * d * tauMinusOne * psi;
        double d2PsiDTau2 = (2.0 * d * tauMinusOne * tauMinusOne - 1.0) * 2.0 * d * psi;
        double d2PsiDDeltaDTau = 4.0 * c * d * deltaMinusOne * tauMinusOne * psi;
        // α carries a bare δ factor, which is why ψ + δ·∂ψ/∂δ appears wherever α is differentiated
        // in δ.
        double alpha = coefficient * distanceB * delta * psi;
        double dAlphaDDelta = coefficient * (distanceB * (psi + delta * dPsiDDelta) + dDistanceBDDelta * delta * psi);
        double d2AlphaDDelta2 = coefficient * (distanceB * (2.0 * dPsiDDelta + delta * d2PsiDDelta2) + 2.0 * dDistanceBDDelta * (psi + delta * dPsiDDelta) + d2DistanceBDDelta2 * delta * psi);
        double dAlphaDTau = coefficient * delta * (dDistanceBDTau * psi + distanceB * dPsiDTau);
        double d2AlphaDTau2 = coefficient * delta * (d2DistanceBDTau2 * psi + 2.0 * dDistanceBDTau * dPsiDTau + distanceB * d2PsiDTau2);
        double d2AlphaDDeltaDTau = coefficient * (distanceB * (dPsiDTau + delta * d2PsiDDeltaDTau) + delta * dDistanceBDDelta * dPsiDTau + dDistanceBDTau * (psi + delta * dPsiDDelta) + d2DistanceBDDeltaDTau * delta * psi);
        // Raw derivatives are scaled here into the δ·, δ²·, τ·, τ²· and δτ· forms that Accumulate
        // produces for the other families.
        return new ReducedDerivatives(alpha, delta * dAlphaDDelta, delta * delta * d2AlphaDDelta2, tau * dAlphaDTau, tau * tau * d2AlphaDTau2, delta * tau * d2AlphaDDeltaDTau);
    }
    /// <summary>
    /// With f = n·exp(h), gDelta and gTau are δ·∂h/∂δ and τ·∂h/∂τ, and deltaGDelta and tauGTau are
    /// δ·∂gDelta/∂δ and τ·∂gTau/∂τ. Then δ²f_δδ = f(gDelta² − gDelta + deltaGDelta). The mixed term
    /// is simply f·gDelta·gTau because h is a δ part plus a τ part in every caller here.
    /// </summary>
    private static void Accumulate(double f, double gDelta,double deltaGDelta,double gTau,double tauGTau,ref DerivativeSum sum)
    {
        sum.value += f;
        sum.deltaA += f * gDelta;
        sum.delta2A += f * (gDelta * gDelta - gDelta + deltaGDelta);
        sum.tauA += f * gTau;
        sum.tau2A += f * (gTau * gTau - gTau + tauGTau);
        sum.deltaTauA += f * gDelta * gTau;
    }
    /// <summary>
    /// Row positions map to the first eight fields in declaration order; the last four are the β
    /// reciprocals precomputed by the constructor.
    /// </summary>
    private readonly record struct NonAnalyticTerm(double N, double A, double B, double Beta, double ACap, double BCap, double C, double D, double OneOverTwoBeta, double TwoOverBeta, double FourOverBeta, double PowOneOverBetaSquared);
    /// <summary>
    /// Row order is coefficient, δ exponent, τ exponent, δ exponent inside the exponential, and its
    /// factor.
    /// </summary>
    private readonly record struct ExponentialTerm(double N, double D, double T, double L, double G);
    private readonly record struct GaussianTerm(double N, double D, double T, double Eta, double Epsilon, double Beta, double Gamma);
    /// <summary>
    /// Same fields as GaussianTerm, but Evaluate uses Beta and Gamma as a linear δ term rather than
    /// a τ bell.
    /// </summary>
    private readonly record struct GergTerm(double N, double D, double T, double Eta, double Epsilon, double Beta, double Gamma);
    /// <summary>
    /// Running totals that Accumulate fills through a ref parameter; Auto layout lets the runtime
    /// order the fields.
    /// </summary>
    [StructLayout(LayoutKind.Auto)]
    private struct DerivativeSum
    {
        public double value;
        public double deltaA;
        public double delta2A;
        public double tauA;
        public double tau2A;
        public double deltaTauA;
    }
}
