namespace Mimebex.Engineering.PTA.RadialComposite;

/// <summary>
/// Parameter bundle for <see cref="RadialCompositeModel"/>: the property contrast between
/// the near-wellbore zone and the outer zone, plus the front radius between them.
/// </summary>
public sealed class RadialCompositeParameters
{
  /// <summary>
  /// Mobility ratio M = (k/μ)<sub>inner</sub> / (k/μ)<sub>outer</sub>. M &lt; 1 indicates the
  /// near-wellbore zone flows more poorly than the outer zone; M &gt; 1 indicates a better
  /// flowing inner zone.
  /// </summary>
  public double MobilityRatio { get; set; } = 1.0d;

  /// <summary>
  /// Storativity ratio F = (φc<sub>t</sub>)<sub>inner</sub> / (φc<sub>t</sub>)<sub>outer</sub>.
  /// </summary>
  public double StorativityRatio { get; set; } = 1.0d;

  /// <summary>Front radius r<sub>f</sub> between the zones (ft).</summary>
  public double FrontRadiusFt { get; set; } = 50.0d;

  /// <summary>Dimensionless front radius r<sub>fD</sub> = r<sub>f</sub>/r<sub>w</sub>.</summary>
  public static double DimensionlessFrontRadius(double frontRadiusFt, double wellboreRadiusFt)
  {
    // Written as !(x > 0) so NaN is rejected along with zero and negatives.
    if (!(frontRadiusFt > 0.0d) || !double.IsFinite(frontRadiusFt))
    {
      throw new ArgumentOutOfRangeException(
        nameof(frontRadiusFt),
        frontRadiusFt,
        "Front radius must be a positive finite value.");
    }

    if (!(wellboreRadiusFt > 0.0d) || !double.IsFinite(wellboreRadiusFt))
    {
      throw new ArgumentOutOfRangeException(
        nameof(wellboreRadiusFt),
        wellboreRadiusFt,
        "Wellbore radius must be a positive finite value.");
    }

    // Strict comparison keeps r_fD above 1, matching ValidateFrontRadiusD. Equal radii would put
    // the front on the wellbore.
    if (frontRadiusFt <= wellboreRadiusFt)
    {
      throw new ArgumentOutOfRangeException(
        nameof(frontRadiusFt),
        frontRadiusFt,
        "Front radius must be greater than the wellbore radius.");
    }

    // Example: the default 50 ft front with r_w = 0.25 ft gives r_fD = 200. With the default M = F
    // = 1, the two zones are identical.
    return frontRadiusFt / wellboreRadiusFt;
  }

  /// <summary>
  /// Diffusivity ratio M/F = [(k/μ)<sub>inner</sub>/(φc<sub>t</sub>)<sub>inner</sub>] /
  /// [(k/μ)<sub>outer</sub>/(φc<sub>t</sub>)<sub>outer</sub>].
  /// </summary>
  public double DiffusivityRatio => MobilityRatio / StorativityRatio;
}
