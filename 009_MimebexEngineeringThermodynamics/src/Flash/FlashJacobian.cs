namespace Mimebex.Engineering.Thermodynamics.Flash;

/// <summary>
/// Partial derivatives evaluated at a converged <see cref="Models.PhaseEquilibrium"/>.
/// </summary>
public sealed class FlashJacobian
{
    /// <summary>Number of components.</summary>
    public int N { get; }

    /// <summary>Total molar volume, m^3/mol.</summary>
    public double V { get; set; }

    /// <summary>Molar compressibility factor of the liquid phase.</summary>
    public double ZL { get; set; }

    /// <summary>Molar compressibility factor of the vapour phase.</summary>
    public double ZV { get; set; }

    /// <summary>Liquid-phase mole fractions x_i in component order.</summary>
    public double[] X { get; set; } = [];

    /// <summary>Vapour-phase mole fractions y_i in component order.</summary>
    public double[] Y { get; set; } = [];

    /// <summary>Derivative of <see cref="V"/> with respect to pressure, in m^3/mol/Pa.</summary>
    public double DV_DP { get; set; }

    /// <summary>Derivative of <see cref="X"/> with respect to pressure, in 1/Pa.</summary>
    public double[] DX_DP { get; set; } = [];

    /// <summary>Derivative of <see cref="Y"/> with respect to pressure, in 1/Pa.</summary>
    public double[] DY_DP { get; set; } = [];

    /// <summary>Derivative of the liquid compressibility factor with respect to pressure, in 1/Pa.</summary>
    public double DZL_DP { get; set; }

    /// <summary>Derivative of the vapour compressibility factor with respect to pressure, in 1/Pa.</summary>
    public double DZV_DP { get; set; }

    /// <summary>Derivatives of <see cref="V"/> with respect to feed mole fractions, in m^3/mol.</summary>
    public double[] DV_DZ { get; set; } = [];

    /// <summary>
    /// Derivatives of <see cref="X"/> with respect to feed mole fractions.
    /// Indexed as <c>[i, k]</c>: liquid composition i against feed component k.
    /// </summary>
    public double[,] DX_DZ { get; set; } = new double[0, 0];

    /// <summary>
    /// Derivatives of <see cref="Y"/> with respect to feed mole fractions.
    /// Indexed as <c>[i, k]</c>: vapour composition i against feed component k.
    /// </summary>
    public double[,] DY_DZ { get; set; } = new double[0, 0];

    /// <summary>Derivatives of <see cref="ZL"/> with respect to feed mole fractions.</summary>
    public double[] DZL_DZ { get; set; } = [];

    /// <summary>Derivatives of <see cref="ZV"/> with respect to feed mole fractions.</summary>
    public double[] DZV_DZ { get; set; } = [];

    /// <summary>
    /// Only N is recorded here. Every array starts empty (length 0) until it is assigned, and
    /// nothing in this class checks array lengths against N. For N = 3, DX_DZ[0, 2] holds
    /// dx_0/dz_2, and both matrix dimensions run over the same components.
    /// </summary>
    public FlashJacobian(int n) => N = n;
}
