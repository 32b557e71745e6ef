namespace Mimebex.Engineering.Process.Flowsheet;

/// <summary>
/// Classical direct substitution for the tear streams.
/// </summary>
/// <remarks>
/// The next estimate is the stream the unit operations have just calculated, so the flowsheet is converged by plugging each solve's
/// output back in as the next assumption. It needs no history of previous estimates.
/// </remarks>
public sealed class DirectSubstitutionAccelerator : IConvergenceAccelerator
{
	/// <summary>A direct-substitution accelerator.</summary>
	public DirectSubstitutionAccelerator()
	{
	}

	/// <inheritdoc />
	public string Name => "DirectSubstitution";

	/// <inheritdoc />
	public void Reset()
	{
	}

	/// <inheritdoc />
	public IReadOnlyList<MaterialStream> Next(
		IReadOnlyList<MaterialStream> assumed,
		IReadOnlyList<MaterialStream> calculated,
		TearTolerances tolerances)
	{
		ArgumentNullException.ThrowIfNull(assumed);
		ArgumentNullException.ThrowIfNull(calculated);
		ArgumentNullException.ThrowIfNull(tolerances);

		// Only the counts are compared; the streams themselves are not checked against each other.
		if (assumed.Count != calculated.Count)
		{
			throw new ArgumentException(
				"The assumed and calculated tear lists must be the same length.",
				nameof(calculated));
		}

		// The calculated list is returned as it is, not copied, so every pass is a pure
		// substitution with no history to clear.
		return calculated;
	}
}
