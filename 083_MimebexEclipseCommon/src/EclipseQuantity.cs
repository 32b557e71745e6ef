namespace Mimebex.Eclipse.Common;

/// <summary>
/// Labels ECLIPSE parameter quantities, not input values. The unit system is case scoped
/// and read separately.
/// </summary>
public enum EclipseQuantity
{
    /// <summary>
    /// Dimensionless without a preferred scale. This is not a fraction.
    /// </summary>
    None,

    /// <summary>
    /// A dimensionless fraction.
    /// </summary>
    Fraction,

    /// <summary>
    /// A coordinate or thickness along an axis.
    /// </summary>
    Length,

    /// <summary>
    /// A pressure.
    /// </summary>
    Pressure,

    /// <summary>
    /// A permeability, displayed in mD.
    /// </summary>
    Permeability,

    /// <summary>
    /// A volume at reservoir conditions.
    /// </summary>
    ReservoirVolume,

    /// <summary>
    /// An oil volume at surface conditions.
    /// </summary>
    SurfaceVolumeOil,

    /// <summary>
    /// A gas volume at surface conditions.
    /// </summary>
    SurfaceVolumeGas,

    /// <summary>
    /// A water volume at surface conditions.
    /// </summary>
    SurfaceVolumeWater,

    /// <summary>
    /// A temperature.
    /// </summary>
    Temperature,

    /// <summary>
    /// Simulation time.
    /// </summary>
    Time,
}
