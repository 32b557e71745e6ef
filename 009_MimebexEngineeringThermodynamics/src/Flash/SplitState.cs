/*
 * Holds the working arrays of a two-phase split (two compositions, their ln φ and a gradient),
 * plus scalars and the density root each side uses; CopyFrom overwrites one instance's values in
 * place, with no reallocation.
 */
using Mimebex.Engineering.Thermodynamics.Eos;

namespace Mimebex.Engineering.Thermodynamics.Flash;

internal sealed class SplitState
{
    public SplitState(int n)
    {
        X = new double[n];
        Y = new double[n];
        LnPhiL = new double[n];
        LnPhiV = new double[n];
        Gradient = new double[n];
        RootL = Phase.Liquid;
    }

    public double[] X { get; }
    public double[] Y { get; }
    public double[] LnPhiL { get; }
    public double[] LnPhiV { get; }
    public double[] Gradient { get; }
    public double V { get; set; }
    public double G { get; set; }
    public Phase RootL { get; set; }
    public Phase RootV { get; set; }

    public void CopyFrom(SplitState other)
    {
        // Copies into this state's own arrays, so the two states share no buffers; other's arrays
        // must be at least as long, or Array.Copy throws.
        Array.Copy(other.X, X, X.Length);
        Array.Copy(other.Y, Y, Y.Length);
        Array.Copy(other.LnPhiL, LnPhiL, LnPhiL.Length);
        Array.Copy(other.LnPhiV, LnPhiV, LnPhiV.Length);
        Array.Copy(other.Gradient, Gradient, Gradient.Length);
        V = other.V;
        G = other.G;
        RootL = other.RootL;
        RootV = other.RootV;
    }
}
