namespace Mimebex.Eclipse.Common;

/// <summary>
/// Unit system named by the case's INTEHEAD unit-code word (index 2):
/// 1 METRIC, 2 FIELD, 3 LAB, 4 PVT-M. Any other value reads as
/// <see cref="Unknown"/>.
/// </summary>
public enum EclipseUnitSystem
{
    /// <summary>
    /// Unknown is 0, so an unset or default value reads as Unknown.
    /// </summary>
    Unknown,
    Metric,
    Field,
    Lab,
    PvtM,
}
