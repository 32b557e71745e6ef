using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.Frac.Validation;

/// <summary>
/// Frac's own input bounds for the propped proppant inventory and the
/// propped fracture volume.
///
/// <para>
/// These are deliberately wide hard limits with a narrower reasonable range,
/// not tight notch windows. They exist only to catch a figure that arrived
/// in the wrong unit or the wrong scale, so no real job reads as out of
/// bounds.
/// </para>
/// </summary>
public static class UnifiedFractureDesignBounds
{
    /// <summary>
    /// Proppant mass bounds (lbm): hard limits 1 to 10,000,000, reasonable
    /// range 1,000 to 4,000,000.
    /// </summary>
    public static readonly ScalarBounds ProppantMass = new(
        "Frac Proppant Mass",
        "lbm",
        1.0,
        10_000_000.0,
        OperationalMin: 1_000.0,
        OperationalMax: 4_000_000.0);

    /// <summary>
    /// Propped fracture volume in pay bounds (ft3): hard limits 0.01 to
    /// 10,000,000, reasonable range 1 to 100,000.
    /// </summary>
    public static readonly ScalarBounds ProppedVolumeInPay = new(
        "Frac Propped Volume In Pay",
        "ft3",
        0.01,
        10_000_000.0,
        OperationalMin: 1.0,
        OperationalMax: 100_000.0);
}
