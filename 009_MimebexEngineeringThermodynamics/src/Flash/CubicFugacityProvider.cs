using System;
using Mimebex.Engineering.Thermodynamics.Eos;

namespace Mimebex.Engineering.Thermodynamics.Flash;

/// <summary>Fugacity provider backed by a pure cubic equation of state.</summary>
internal sealed class CubicFugacityProvider : IFugacityProvider
{
    private readonly CubicEoS _eos;
    private readonly double[] _a, _b;
    private readonly FlashScratch _scratch;

    internal CubicFugacityProvider(CubicEoS eos, FlashScratch scratch)
    {
        _eos = eos ?? throw new ArgumentNullException(nameof(eos));
        _scratch = scratch;
        // These alias the scratch buffers, so providers built on one scratch overwrite each
        // other's working arrays.
        _a = scratch.A;
        _b = scratch.B;
    }

    /// <summary>Lower-Gibbs root of a mixture through the one shared cubic decision; when
    /// <paramref name="lnPhi"/> is given, the ln φ of the chosen root is copied into it.</summary>
    public (Phase Root, double Gibbs) LowerGibbsRoot(double T, double P, double[] x, double[]? lnPhi)
    {
        var (root, gibbs) = MultiphaseSplit.LowerGibbsCore(_eos, T, P, x, _a, _b, _scratch.PhiL, _scratch.PhiV, _scratch.LnL, _scratch.LnV);
        // Copied out because the next read overwrites the shared scratch arrays; lnPhi must hold
        // at least x.Length entries.
        if (lnPhi != null) Array.Copy(root == Phase.Liquid ? _scratch.LnL : _scratch.LnV, lnPhi, x.Length);
        return (root, gibbs);
    }

    /// <summary>The ln φ the last read built for its chosen root (count = component count).</summary>
    internal ReadOnlySpan<double> LnPhiOfLastRead(Phase root, int count) => (root == Phase.Liquid ? _scratch.LnL : _scratch.LnV).AsSpan(0, count);
}
