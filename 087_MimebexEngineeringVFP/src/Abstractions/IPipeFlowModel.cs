namespace Mimebex.Engineering.VFP.Abstractions;

/// <summary>
/// Common base of the single-phase and multi-phase pipe flow models.
/// </summary>
public interface IPipeFlowModel
{
}
