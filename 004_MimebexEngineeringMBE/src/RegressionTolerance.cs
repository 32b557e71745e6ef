namespace Mimebex.Engineering.MBE;

/// <summary>
/// Shared zero-drive threshold: with pressures near 200 bar it is 2e-6 bar.
/// </summary>
internal static class RegressionTolerance
{
    /// <summary>Relative threshold, against the pressure magnitude, below which a
    /// pressure drive is treated as zero.</summary>
    internal const double RelativeSpread = 1e-8;
}
