using Mimebex.Engineering.Core.Validation;
using Mimebex.Numerics.Laplace;
using Mimebex.Numerics.Special;

namespace Mimebex.Engineering.PTA.MathFunctions;

/// <summary>
/// Vertical well in an infinite homogeneous reservoir: the line-source solution at any radius
/// and the finite-wellbore solution with wellbore storage and skin, inverted from Laplace space.
/// </summary>
public static class InfiniteHomogeneousReservoir
{
    /// <summary>Stehfest terms; the bounded models invert with the same count, so their
    /// boundary increments are net of exactly this infinite-acting term.</summary>
    public const int StehfestTermCount = 14;

    /// <summary>
    /// Line-source solution <c>pD = −½·Ei(−rD²/(4·tD))</c>. tD = 100, rD = 1 gives
    /// −½·Ei(−0.0025) ≈ 2.708.
    /// </summary>
    public static double Pd(double td, double rd)
    {
        PtaDimensionlessBounds.TimePositive.Validate(td, nameof(td));
        PtaDimensionlessBounds.Radius.Validate(rd, nameof(rd));
        return -0.5 * ExponentialIntegral.Evaluate(-rd * rd / (4.0 * td));
    }

    /// <summary>
    /// Wellbore pressure drop with wellbore storage and skin, the Stehfest inverse of
    /// <see cref="PwdRinLaplaceSpace(double,double,double)"/>. With cd = 0 and S = 0 it tends to
    /// ½(ln tD + 0.80907) once tD is large.
    /// </summary>
    public static double PwdR(double td, double cd, double skinFactor)
    {
        PtaDimensionlessBounds.TimePositive.Validate(td, nameof(td));
        PtaDimensionlessBounds.Storage.Validate(cd, nameof(cd));
        ProductionBounds.SkinFactor.Validate(skinFactor, nameof(skinFactor));
        return Stehfest.Inverse(s => PwdRinLaplaceSpace(s, cd, skinFactor), td, StehfestTermCount);
    }

    /// <summary>
    /// Laplace-space wellbore solution
    /// <c>p̄wD = (K0(√s) + S·√s·K1(√s)) / (s·[√s·K1(√s) + CD·s·(K0(√s) + S·√s·K1(√s))])</c>.
    /// </summary>
    public static double PwdRinLaplaceSpace(double s, double cd, double skinFactor)
    {
        PtaDimensionlessBounds.LaplaceS.Validate(s, nameof(s));
        PtaDimensionlessBounds.Storage.Validate(cd, nameof(cd));
        ProductionBounds.SkinFactor.Validate(skinFactor, nameof(skinFactor));
        double k0 = 0, k1 = 0;
        KernelBessels(s, ref k0, ref k1);
        return PwdRinLaplaceSpace(s, cd, skinFactor, k0, k1);
    }

    /// <summary>
    /// The same solution from Bessel values precomputed by <see cref="KernelBessels"/>; only their
    /// ratio K0/K1 enters, so exponentially scaled values serve as well as plain ones.
    /// </summary>
    public static double PwdRinLaplaceSpace(double s, double cd, double skinFactor, double k0, double k1)
    {
        double sqrtS = Math.Sqrt(s);
        // Formation impedance K0/(√s·K1) plus skin; (ψ + S)/(s(1 + CD·s·(ψ + S))) is the form
        // above divided through by √s·K1.
        double psi = k0 / (sqrtS * k1) + skinFactor;
        double denominator = s * (1.0 + cd * s * psi);
        // A degenerate sample returns 0 so it adds nothing to the Stehfest sum.
        if (Math.Abs(denominator) < 1e-30 || !double.IsFinite(denominator) || !double.IsFinite(psi))
            return 0.0;
        return psi / denominator;
    }

    /// <summary>
    /// Exponentially scaled K0(√s) and K1(√s) (both times e^√s), which stay representable where
    /// the plain values underflow.
    /// </summary>
    public static void KernelBessels(double s, ref double k0, ref double k1)
    {
        double sqrtS = Math.Sqrt(s);
        k0 = ScaledBessel.K0e(sqrtS);
        k1 = ScaledBessel.K1e(sqrtS);
    }
}
