/*
 * Computes the reduced residual Helmholtz energy of a two-constant cubic equation with a van der
 * Waals one-fluid mixture, together with its density, temperature and composition derivatives. The
 * constructor rejects unsupported equations and copies the per-component b and the kij matrix.
 * Evaluate gets the mixed a, b and their temperature derivatives from Mixed, which reuses its last
 * result when T and composition repeat. ComponentA caches per-component a(T) and its derivatives
 * for both MixtureA and CompositionDerivatives; each cache is a plain field replaced on a miss.
 */
using Mimebex.Engineering.Thermodynamics.Eos;
using Mimebex.Engineering.Thermodynamics.Mixing;

namespace Mimebex.Engineering.Thermodynamics.Helmholtz;

/// <summary>The residual Helmholtz energy of a two-constant cubic equation of state.</summary>
public sealed class CubicResidualHelmholtz : IResidualHelmholtzModel
{
    private readonly CubicEoS _eos;
    private readonly double[,] _kij;
    private readonly double[] _b;
    private readonly double _delta1, _delta2;

    public CubicResidualHelmholtz(CubicEoS eos)
    {
        ArgumentNullException.ThrowIfNull(eos);

        if (eos.MixingRule is not VanDerWaalsMixing)
            throw new ArgumentException("Only the van der Waals one-fluid mixing rule is written as a Helmholtz energy.", nameof(eos));

        if (eos.VolumeTranslation is not null)
            throw new ArgumentException("A volume translation is not part of the residual Helmholtz energy.", nameof(eos));

        // Written as a negated comparison so that NaN deltas are rejected too, since any
        // comparison with NaN is false.
        if (!(eos.Equation.Delta1 - eos.Equation.Delta2 > 0.0))
            throw new ArgumentException("Van der Waals (δ₁ = δ₂) has no logarithmic attraction term to write; only Peng–Robinson and SRK are.", nameof(eos));

        _eos = eos;
        _b = eos.ComponentB();
        var n = _b.Length;
        var kij = eos.Kij;
        // A null kij becomes an all-zero matrix, so each pair mixes as √(a_i a_j); the clone keeps
        // later writes to eos.Kij from reaching this object.
        _kij = kij is null ? new double[n, n] : (double[,])kij.Clone();
        _delta1 = eos.Equation.Delta1;
        _delta2 = eos.Equation.Delta2;
    }

    public int ComponentCount => _b.Length;

    /// <inheritdoc />
    public ResidualHelmholtz Evaluate(double T, double rho, ReadOnlySpan<double> x)
    {
        var (a, da, d2a, b) = Mixed(T, x);
        const double R = 8.314462618;
        var eta = b * rho;

        var denominator = _delta1 - _delta2;
        var q1 = 1.0 + _delta1 * eta;
        var q2 = 1.0 + _delta2 * eta;
        var A = q1 * q2;
        // B is dA/dη, because d(q1 q2)/dη = δ₁q2 + δ₂q1.
        var B = _delta1 * q2 + _delta2 * q1;

        var lnRatio = Math.Log(q1 / q2);
        var bTilde = b * R * T;
        var coeff = a / bTilde;                       // a / (b R T)

        var Z2 = (da * T - a) / bTilde;
        var Z3 = (d2a * T - 2.0 * da + 2.0 * a / T) * T / bTilde;

        // The attraction term is −a/(bRT(δ₁−δ₂))·ln(q1/q2); η must stay below 1 for the first
        // logarithm.
        var phi0 = -Math.Log(1.0 - eta) - coeff / denominator * lnRatio;
        // η·dφ/dη: the repulsive part gives η/(1−η) and the log part differentiates to (δ₁−δ₂)/A,
        // cancelling the denominator.
        var first = eta / (1.0 - eta) - coeff * eta / A;

        // η·d(first)/dη, so second − first below equals η²·d²φ/dη².
        var second = eta / ((1.0 - eta) * (1.0 - eta)) - coeff * eta * (A - eta * B) / (A * A);

        // After phi0 and first, the fields are η²φ″, T·∂φ/∂T (Z2 is T·∂/∂T of a/(bRT)), T²·∂²φ/∂T²
        // (from Z3), and T·η·∂²φ/∂T∂η.
        return new ResidualHelmholtz(
            phi0,
            first,
            second - first,
            -Z2 / denominator * lnRatio,
            -Z3 / denominator * lnRatio,
            -Z2 * eta / A);
    }

    /// <inheritdoc />
    public void CompositionDerivatives(
        double T,
        double rho,
        ReadOnlySpan<double> x,
        Span<double> dAlphaDx)
    {
        var n = _b.Length;

        // ∂a/∂x_i = 2 Σ_j x_j (1 − k_ij) √(a_i a_j).
        var A = ComponentA(T).A;
        var cross = 0.0;
        // Up to 64 components live on the stack; larger mixtures fall back to the heap.
        Span<double> dAdx = n <= 64 ? stackalloc double[n] : new double[n];

        for (var i = 0; i < n; i++)
        {
            var sum = 0.0;
            for (var j = 0; j < n; j++)
                sum += x[j] * Cross(A, i, j);

            dAdx[i] = 2.0 * sum;
            // Σ x_i·sum rebuilds the mixed a, so the uncached path needs no MixtureA call.
            cross += x[i] * sum;
        }

        var b = MixtureB(x);
        var eta = b * rho;
        var denominator = _delta1 - _delta2;
        var q1 = 1.0 + _delta1 * eta;
        var q2 = 1.0 + _delta2 * eta;
        var lnRatio = Math.Log(q1 / q2);
        var bTilde = 8.314462618 * T;

        for (var i = 0; i < n; i++)
        {
            // Derivative of −ln(1−η) with each x_i treated as independent, since ∂η/∂x_i = ρ·b_i.
            var volume = rho * _b[i] / (1.0 - eta);
            // Quotient rule on (a/b)·ln(q1/q2), with d ln(q1/q2)/dη = (δ₁−δ₂)/(q1 q2) times ρ·b_i.
            var attraction = ((dAdx[i] / b - cross * _b[i] / (b * b)) * lnRatio
                + cross / b * (denominator / (q1 * q2)) * rho * _b[i])
                / (bTilde * denominator);

            dAlphaDx[i] = volume - attraction;
        }
    }

    /// <inheritdoc />
    public double ReducingDensity(ReadOnlySpan<double> x)
    {
        // Returns 1/(4b): with b = 0.00002 the result is 12500.
        return 0.25 / MixtureB(x);
    }

    private double MixtureB(ReadOnlySpan<double> x)
    {
        var sum = 0.0;
        for (var i = 0; i < _b.Length; i++)
            sum += x[i] * _b[i];

        return sum;
    }

    private MixedCache? _mixed;

    private (double A, double DaDT, double D2aDT2, double B) Mixed(double T, ReadOnlySpan<double> x)
    {
        var cached = _mixed;
        // Hits only on exact equality of T and of every mole fraction; the stored array is a copy,
        // so later changes to the caller's buffer cannot alter the cached key.
        if (cached is not null && cached.T == T && x.SequenceEqual(cached.X))
            return cached.Values;

        var (a, da, d2a) = MixtureA(T, x);
        var values = (a, da, d2a, MixtureB(x));
        _mixed = new MixedCache(T, x.ToArray(), values);
        return values;
    }

    // A depends on temperature alone, so it is refreshed on a change of T and kept
    // across changes of density or composition.
    private ComponentCache? _component;

    private ComponentCache ComponentA(double T)
    {
        var cached = _component;
        if (cached is not null && cached.T == T)
            return cached;

        cached = new ComponentCache(T, _eos.ComponentA(T), _eos.ComponentDaDT(T), _eos.ComponentD2aDT2(T));
        _component = cached;
        return cached;
    }

    private sealed record ComponentCache(double T, double[] A, double[] DaDT, double[] D2aDT2);

    private sealed record MixedCache(double T, double[] X, (double A, double DaDT, double D2aDT2, double B) Values);

    private (double A, double DaDT, double D2aDT2) MixtureA(double T, ReadOnlySpan<double> x)
    {
        var n = _b.Length;
        var (_, A, DaDT, D2aDT2) = ComponentA(T);

        var a = 0.0;
        var da = 0.0;
        var d2a = 0.0;

        for (var i = 0; i < n; i++)
        {
            for (var j = 0; j < n; j++)
            {
                // kij is read as stored for both orders of a pair; each off-diagonal pair enters
                // twice.
                var delta = x[i] * x[j] * (1.0 - _kij[i, j]);
                var root = Math.Sqrt(A[i] * A[j]);

                // Chain rule on √(a_i a_j): d√u/dT = u′/(2√u) with u′ = a_i′a_j + a_i a_j′.
                var dRoot = (DaDT[i] * A[j] + A[i] * DaDT[j]) / (2.0 * root);
                // Second derivative of √u: u″/(2√u) − (u′/(2√u))²/√u, where the middle term of u″
                // is 2 a_i′ a_j′.
                var d2Root = (D2aDT2[i] * A[j] + 2.0 * DaDT[i] * DaDT[j] + A[i] * D2aDT2[j]) / (2.0 * root)
                    - dRoot * dRoot / root;

                a += delta * root;
                da += delta * dRoot;
                d2a += delta * d2Root;
            }
        }

        return (a, da, d2a);
    }

    private double Cross(double[] a, int i, int j)
    {
        // The same combining rule as MixtureA, used without temperature derivatives.
        return (1.0 - _kij[i, j]) * Math.Sqrt(a[i] * a[j]);
    }
}
