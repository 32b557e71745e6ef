namespace Mimebex.Engineering.VFP.Providers;

/// <summary>
/// Primitive gas values accepted by TraverseFluidProvider's guarded fast path.
/// </summary>
/// <param name="DensityLbPerFt3">In-situ gas density in pounds per cubic foot.</param>
/// <param name="ViscosityCP">In-situ gas viscosity in centipoise.</param>
/// <param name="VolumeFactorRcfPerScf">Gas volume factor in reservoir cubic feet per standard cubic foot.</param>
internal readonly record struct TraverseGas(double DensityLbPerFt3, double ViscosityCP, double VolumeFactorRcfPerScf);
