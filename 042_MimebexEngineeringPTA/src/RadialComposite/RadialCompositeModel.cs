namespace Mimebex.Engineering.PTA.RadialComposite;

using Mimebex.Engineering.Core.Validation;
using Mimebex.Engineering.PTA.Models;
using Mimebex.Numerics.Laplace;
using Mimebex.Numerics.Special;

/// <summary>
/// Constant-rate radial composite solution: an inner zone around the well out to the front
/// radius r<sub>f</sub>, surrounded by an infinite outer zone, with wellbore storage and skin.
/// The contrast between the zones is described by the mobility ratio M and the storativity
/// ratio F. The solution is inverted numerically from Laplace space.
/// </summary>
/// <remarks>
/// <para>
/// Property ratios (inner zone over outer zone): M = (k/μ)<sub>inner</sub>/(k/μ)<sub>outer</sub>
/// and F = (φc<sub>t</sub>)<sub>inner</sub>/(φc<sub>t</sub>)<sub>outer</sub>.
/// </para>
/// <code>
/// P_wD(s) =  (psi + S) / [ s ( 1 + C_D·s·(psi + S) ) ]
/// psi     =  (lambda·I_0(σ) + K_0(σ)) / ( σ·(K_1(σ) − lambda·I_1(σ)) )
/// lambda  =  (K_1(x1) − ξ·K_0(x1)) / (I_1(x1) + ξ·I_0(x1))
/// ξ       =  σ2 / (M·σ) · K_1(x2) / K_0(x2)
/// σ = sqrt(s),  σ2 = sqrt(s·M / F),  x1 = σ·r_fD,  x2 = σ2·r_fD
/// </code>
/// <para>
/// Where the interface terms cannot be evaluated, psi falls back to the homogeneous
/// K_0(σ) / (σ·K_1(σ)).
/// </para>
/// </remarks>
public sealed class RadialCompositeModel : PtaModelBase
{
  private readonly double _mobilityRatio;
  private readonly double _storativityRatio;
  private readonly double _frontRadiusFt;
  private readonly double _frontRadiusD;

  /// <param name="fluid">Fluid properties.</param>
  /// <param name="well">Well properties (wellbore radius used for r<sub>fD</sub>).</param>
  /// <param name="reservoir">Reservoir properties.</param>
  /// <param name="mobilityRatio">M = (k/μ)<sub>inner</sub> / (k/μ)<sub>outer</sub>.</param>
  /// <param name="storativityRatio">F = (φc<sub>t</sub>)<sub>inner</sub> / (φc<sub>t</sub>)<sub>outer</sub>.</param>
  /// <param name="frontRadiusFt">Front radius r<sub>f</sub> between the zones (ft).</param>
  public RadialCompositeModel(
    Fluid fluid,
    Well well,
    Reservoir reservoir,
    double mobilityRatio,
    double storativityRatio,
    double frontRadiusFt)
      : base(fluid, well, reservoir)
  {
    ValidateMobilityRatio(mobilityRatio);
    ValidateStorativityRatio(storativityRatio);

    _mobilityRatio = mobilityRatio;
    _storativityRatio = storativityRatio;
    _frontRadiusFt = frontRadiusFt;
    _frontRadiusD = RadialCompositeParameters.DimensionlessFrontRadius(frontRadiusFt, well.Rw);
  }

  /// <summary>Mobility ratio M (inner/outer).</summary>
  public double MobilityRatio => _mobilityRatio;

  /// <summary>Storativity ratio F (inner/outer).</summary>
  public double StorativityRatio => _storativityRatio;

  /// <summary>Front radius between the zones (ft).</summary>
  public double FrontRadiusFt => _frontRadiusFt;

  /// <summary>Dimensionless front radius r<sub>fD</sub> = r<sub>f</sub>/r<sub>w</sub>.</summary>
  public double FrontRadiusD => _frontRadiusD;

  /// <inheritdoc />
  public override double PressureDrop(double time, double q)
  {
    // Validation runs on every call because the base data holders are mutable and may change after
    // construction.
    ValidateProperties();
    TimeBounds.Hours.Validate(time, nameof(time));

    // Returns before Td: the Stehfest scheme samples s in proportion to 1/tD, so tD = 0 cannot be
    // inverted.
    if (time == 0)
    {
      return 0;
    }

    var tD = Td(time);
    var pwD = PwdRadialComposite(tD);

    return GuardDeltaP(FromDimensionlessPressureDrop(pwD, q), q);
  }

  private double PwdRadialComposite(double tD)
  {
    // Stehfest needs an even count. Larger counts amplify round-off in double precision.
    const int terms = 14;
    var cd = Cd();
    var skin = Well.SkinFactor;
    var m = _mobilityRatio;
    var f = _storativityRatio;
    var rfD = _frontRadiusD;

    // Each sample goes through the public overload, so all arguments are re-validated on every one
    // of the 14 evaluations.
    return Stehfest.Inverse(s => PwdInLaplaceSpace(s, cd, skin, m, f, rfD), tD, terms);
  }

  /// <summary>
  /// Laplace-space radial composite solution P<sub>wD</sub>(s) with wellbore storage and skin.
  /// </summary>
  public static double PwdInLaplaceSpace(
    double s,
    double cd,
    double skinFactor,
    double mobilityRatio,
    double storativityRatio,
    double frontRadiusD)
  {
    // This overload is public, so it checks every argument itself instead of relying on the
    // constructor.
    PtaDimensionlessBounds.LaplaceS.Validate(s, nameof(s));
    PtaDimensionlessBounds.Storage.Validate(cd, nameof(cd));
    ProductionBounds.SkinFactor.Validate(skinFactor, nameof(skinFactor));
    ValidateMobilityRatio(mobilityRatio);
    ValidateStorativityRatio(storativityRatio);
    ValidateFrontRadiusD(frontRadiusD);

    var psi = FormationImpedance(s, mobilityRatio, storativityRatio, frontRadiusD);

    return PwdInLaplaceSpace(s, cd, skinFactor, psi);
  }

  /// <summary>
  /// Assembles P<sub>wD</sub> = (ψ + S) / [s(1 + C<sub>D</sub>·s·(ψ + S))] from a formation
  /// impedance ψ, guarding ψ + S and the storage denominator.
  /// </summary>
  internal static double PwdInLaplaceSpace(double s, double cd, double skinFactor, double psi)
  {
    var wellbore = psi + skinFactor;
    var denominator = s * (1.0d + (cd * s * wellbore));

    // A degenerate sample returns 0 rather than NaN, so it adds nothing to the inversion sum
    // instead of poisoning it.
    if (Math.Abs(denominator) < 1e-30 || !double.IsFinite(denominator) || !double.IsFinite(wellbore))
    {
      return 0.0d;
    }

    return wellbore / denominator;
  }

  public static void ValidateFrontRadiusD(double frontRadiusD)
  {
    PtaDimensionlessBounds.Radius.Validate(frontRadiusD, nameof(frontRadiusD));

    // The front must lie outside the wellbore.
    if (!(frontRadiusD > 1.0d))
    {
      throw new ArgumentOutOfRangeException(
        nameof(frontRadiusD),
        frontRadiusD,
        "Dimensionless front radius r_fD = r_f / r_w must be greater than 1.");
    }
  }

  /// <summary>
  /// Calculates the formation impedance ψ(s) entering P<sub>wD</sub>(s).
  /// </summary>
  internal static double FormationImpedance(
    double s,
    double mobilityRatio,
    double storativityRatio,
    double frontRadiusD)
  {
    var sqrtS = Math.Sqrt(s);
    // σ2 = sqrt(s·M/F): on the inner-zone time scale the outer zone diffuses at
    // η_outer/η_inner = F/M of the inner rate (the inverse of the diffusivity ratio M/F).
    // Validation guarantees F > 0, so there is no division by zero.
    var sqrtRatio = Math.Sqrt((s * mobilityRatio) / storativityRatio);

    var x1 = sqrtS * frontRadiusD;
    var x2 = sqrtRatio * frontRadiusD;

    // NaN only when x2 is non-positive or non-finite; the model then falls back to the single-zone
    // result.
    var k1OverK0 = BesselK1OverK0(x2);

    if (!double.IsFinite(k1OverK0))
    {
      return HomogeneousPsi(sqrtS);
    }

    // ξ is positive because σ2, σ, M and K1/K0 are all positive. Check: with M = F = 1, x1 = x2
    // and ξ = K1/K0, so λ = 0 and ψ reduces to the homogeneous form.
    var d1 = (sqrtRatio / (mobilityRatio * sqrtS)) * k1OverK0;
    var lambda = InterfaceLambda(x1, d1);

    // These are evaluated at σ, i.e. at the wellbore (r_D = 1), not at the front.
    var i0 = MathNet.Numerics.SpecialFunctions.BesselI0(sqrtS);
    var i1 = MathNet.Numerics.SpecialFunctions.BesselI1(sqrtS);
    var k0 = MathNet.Numerics.SpecialFunctions.BesselK0(sqrtS);
    var k1 = MathNet.Numerics.SpecialFunctions.BesselK1(sqrtS);

    if (!double.IsFinite(lambda))
    {
      return HomogeneousPsi(sqrtS);
    }

    var numerator = (lambda * i0) + k0;
    var denominator = sqrtS * (k1 - (lambda * i1));

    if (Math.Abs(denominator) < 1e-30 || !double.IsFinite(numerator) || !double.IsFinite(denominator))
    {
      return HomogeneousPsi(sqrtS);
    }

    var psi = numerator / denominator;

    if (!double.IsFinite(psi))
    {
      return HomogeneousPsi(sqrtS);
    }

    return psi;
  }

  private static double InterfaceLambda(double x1, double xi)
  {
    // For large x1, λ ≈ π·e^(−2·x1)·(1−ξ)/(1+ξ), about 1e-17 at x1 = 20. Dropping it to 0 avoids
    // overflowing I0 and I1.
    if (x1 > 20.0d || !double.IsFinite(x1))
    {
      return 0.0d;
    }

    var i0 = MathNet.Numerics.SpecialFunctions.BesselI0(x1);
    var i1 = MathNet.Numerics.SpecialFunctions.BesselI1(x1);
    var k0 = MathNet.Numerics.SpecialFunctions.BesselK0(x1);
    var k1 = MathNet.Numerics.SpecialFunctions.BesselK1(x1);

    if (!double.IsFinite(i0) || !double.IsFinite(i1) || !double.IsFinite(k0) || !double.IsFinite(k1))
    {
      return 0.0d;
    }

    var denominator = i1 + (xi * i0);

    if (Math.Abs(denominator) < 1e-30)
    {
      return 0.0d;
    }

    return (k1 - (xi * k0)) / denominator;
  }

  private static double BesselK1OverK0(double x)
  {
    if (x <= 0.0d || !double.IsFinite(x))
    {
      return double.NaN;
    }

    // K_1(x)/K_0(x) -> 1 for large x.
    if (x > 50.0d)
    {
      return 1.0d;
    }

    var k0 = MathNet.Numerics.SpecialFunctions.BesselK0(x);
    var k1 = MathNet.Numerics.SpecialFunctions.BesselK1(x);

    if (k0 <= 0.0d || !double.IsFinite(k0) || !double.IsFinite(k1))
    {
      return 1.0d;
    }

    return k1 / k0;
  }

  /// <summary>
  /// Infinite single-zone impedance, evaluated with σ = sqrt(s).
  /// </summary>
  private static double HomogeneousPsi(double sigma1)
  {
    var k0 = MathNet.Numerics.SpecialFunctions.BesselK0(sigma1);
    var k1 = MathNet.Numerics.SpecialFunctions.BesselK1(sigma1);
    var denominator = sigma1 * k1;

    if (Math.Abs(denominator) < 1e-30)
    {
      return 0.0d;
    }

    return k0 / denominator;
  }

  public static void ValidateMobilityRatio(double mobilityRatio)
  {
    // The negated comparison also rejects NaN, which fails every ordered comparison.
    if (!(mobilityRatio > 0.0d) || !double.IsFinite(mobilityRatio))
    {
      throw new ArgumentOutOfRangeException(
        nameof(mobilityRatio),
        mobilityRatio,
        "Mobility ratio M = (k/μ)_inner / (k/μ)_outer must be a positive finite value.");
    }
  }

  public static void ValidateStorativityRatio(double storativityRatio)
  {
    if (!(storativityRatio > 0.0d) || !double.IsFinite(storativityRatio))
    {
      throw new ArgumentOutOfRangeException(
        nameof(storativityRatio),
        storativityRatio,
        "Storativity ratio F = (φcₜ)_inner / (φcₜ)_outer must be a positive finite value.");
    }
  }
}
