using System;
using Mimebex.Engineering.Core.Measures;

namespace Mimebex.Engineering.VFP.MultiPhase;

/// <summary>
///     The correlations' <b>acceptance rule</b> for the pipe models' surface tension, shared by
///     every pipe flow model: a surface tension no less than 0.001 dyn/cm, applied where the
///     correlations use it.
/// </summary>
/// <remarks>
///     The pipe correlations' tension groups divide by the surface tension, so the tension
///     feeds the groups no lower than that floor.
/// </remarks>
public static class CorrelationTension
{
	/// <summary>
	///     The tension the pipe correlations' groups divide by: <paramref name="tension"/> itself,
	///     or 0.001 dyn/cm where it is below it.
	/// </summary>
	/// <remarks>
	///     A non-positive or non-finite tension is rejected.
	/// </remarks>
	public static InterfacialTension ForGroups(InterfacialTension tension)
	{
		// A null tension throws here rather than failing at the property read.
		ArgumentNullException.ThrowIfNull(tension);

		double dynesPerCm = tension.DynesPerCm;

		// A non-finite tension is rejected the same way as a non-positive one.
		if (!double.IsFinite(dynesPerCm) || dynesPerCm <= 0)
		{
			// Zero, negative, NaN and infinite tensions all throw; only finite positive values
			// reach the floor.
			throw new ArgumentOutOfRangeException(
				nameof(tension),
				dynesPerCm,
				"Interfacial Tension must be positive. "
				+ "A non-positive value is the critical contact, where the pipe-correlation groups "
				+ "divide by the tension. Got:"
			);
		}

		// Example: 0.0002 dyn/cm becomes 0.001 dyn/cm. A value of 0.5 dyn/cm is returned as the
		// same instance, which callers detect by reference.
		return dynesPerCm < 0.001
			? InterfacialTension.FromDynesPerCm(0.001)
			: tension;
	}
}
