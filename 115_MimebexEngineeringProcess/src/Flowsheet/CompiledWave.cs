/*
 * Holds one wave: its single-unit acyclic components with their precomputed levels, and its cyclic
 * components.
 */
namespace Mimebex.Engineering.Process.Flowsheet;

internal sealed class CompiledWave
{
	public CompiledWave(int[] acyclic, int[][] acyclicLevels, CyclicComponent[] cyclic)
	{
		Acyclic = acyclic;
		AcyclicLevels = acyclicLevels;
		Cyclic = cyclic;
	}

	public int[] Acyclic { get; }

	public int[][] AcyclicLevels { get; }

	public CyclicComponent[] Cyclic { get; }
}
