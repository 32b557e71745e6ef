/*
 * Evaluates the power-law critical choke equation q = C·p·S^P / GLR^N, where S is the choke size
 * in 64ths of an inch and each subclass supplies C, N and P. WellheadPressure and ChokeDiameter
 * solve the same equation algebraically for p or S, so the three agree for a given subclass.
 * ChokeSizeIn64ths rounds the solved size up to a whole 64th. The calculating methods check their
 * inputs before computing.
 */
using Mimebex.Engineering.SF.Abstractions;

namespace Mimebex.Engineering.SF.Choke.MultiPhase;

/// <summary>
/// Base class for critical multiphase choke correlations of the Gilbert power-law form.
/// </summary>
public abstract class GilbertTypeChokeBase : IChokeModel
{
    /// <summary>
    /// Correlation name.
    /// </summary>
    public abstract string Name { get; }

    /// <summary>
    /// These three values are the only ones that differ between subclasses: C scales the pressure,
    /// N is the GLR exponent and P the size exponent.
    /// </summary>
    protected abstract double CoefficientC { get; }
    protected abstract double ExponentN { get; }
    protected abstract double ExponentP { get; }
    /// <summary>
    /// Selects critical or subcritical flow.
    /// </summary>
    public ChokeFlowRegime FlowRegime => ChokeFlowRegime.Critical;

    /// <summary>
    /// Calculates liquid flow rate in bbl/day.
    /// </summary>
    public double FlowRate(double wellheadPressure, double chokeDiameter, double gasLiquidRatio)
    {
        ValidateInputs(wellheadPressure, chokeDiameter, gasLiquidRatio);

        // A 0.5 in choke becomes S = 32.
        var sizeIn64ths = chokeDiameter * 64.0;
        // With C = 1000^0.546/435, N = 0.546 and P = 1.89, 500 psi, S = 32 and a GLR of 1000 give
        // 500·32^1.89/435 ≈ 500·699.6/435 ≈ 804 bbl/day, since GLR^N cancels the 1000^N in C.
        return CoefficientC * wellheadPressure * Math.Pow(sizeIn64ths, ExponentP) / Math.Pow(gasLiquidRatio, ExponentN);
    }

    /// <summary>
    /// Solves wellhead pressure from liquid flow rate in bbl/day.
    /// </summary>
    public double WellheadPressure(double liquidRate, double chokeDiameter, double gasLiquidRatio)
    {
        ValidateRateInputs(liquidRate, chokeDiameter, gasLiquidRatio);

        var sizeIn64ths = chokeDiameter * 64.0;
        // Rearranged for pressure: feeding 804 bbl/day back in with the same choke and GLR returns
        // about 500 psi.
        return liquidRate * Math.Pow(gasLiquidRatio, ExponentN) / (CoefficientC * Math.Pow(sizeIn64ths, ExponentP));
    }

    /// <summary>
    /// Solves actual choke diameter in inches from liquid flow rate in bbl/day.
    /// </summary>
    public double ChokeDiameter(double wellheadPressure, double liquidRate, double gasLiquidRatio)
    {
        ValidateSizeInputs(wellheadPressure, liquidRate, gasLiquidRatio);

        // Takes the P-th root of q·GLR^N/(C·p) to get S, then divides by 64 for inches.
        var chokeSizeIn64ths = Math.Pow(
            liquidRate * Math.Pow(gasLiquidRatio, ExponentN) / (CoefficientC * wellheadPressure),
            1.0 / ExponentP);

        return chokeSizeIn64ths / 64.0;
    }

    /// <summary>
    /// Rounds up to the next 1/64 inch.
    /// </summary>
    public int ChokeSizeIn64ths(double wellheadPressure, double liquidRate, double gasLiquidRatio) =>
        (int)Math.Ceiling(ChokeDiameter(wellheadPressure, liquidRate, gasLiquidRatio) * 64.0);

    private static void ValidateInputs(double wellheadPressure, double chokeDiameter, double gasLiquidRatio)
    {
        if (wellheadPressure <= 0.0)
            throw new ArgumentOutOfRangeException(nameof(wellheadPressure), "Wellhead pressure must be positive.");
        if (chokeDiameter <= 0.0)
            throw new ArgumentOutOfRangeException(nameof(chokeDiameter), "Choke diameter must be positive.");
        if (gasLiquidRatio <= 0.0)
            throw new ArgumentOutOfRangeException(nameof(gasLiquidRatio), "Gas-liquid ratio must be positive.");
    }

    /// <summary>
    /// Pressure is the unknown here, so only rate, diameter and GLR are checked; ValidateSizeInputs
    /// likewise leaves out the diameter, which is the unknown there.
    /// </summary>
    private static void ValidateRateInputs(double liquidRate, double chokeDiameter, double gasLiquidRatio)
    {
        if (liquidRate <= 0.0)
            throw new ArgumentOutOfRangeException(nameof(liquidRate), "Liquid rate must be positive.");
        if (chokeDiameter <= 0.0)
            throw new ArgumentOutOfRangeException(nameof(chokeDiameter), "Choke diameter must be positive.");
        if (gasLiquidRatio <= 0.0)
            throw new ArgumentOutOfRangeException(nameof(gasLiquidRatio), "Gas-liquid ratio must be positive.");
    }

    private static void ValidateSizeInputs(double wellheadPressure, double liquidRate, double gasLiquidRatio)
    {
        if (wellheadPressure <= 0.0)
            throw new ArgumentOutOfRangeException(nameof(wellheadPressure), "Wellhead pressure must be positive.");
        if (liquidRate <= 0.0)
            throw new ArgumentOutOfRangeException(nameof(liquidRate), "Liquid rate must be positive.");
        if (gasLiquidRatio <= 0.0)
            throw new ArgumentOutOfRangeException(nameof(gasLiquidRatio), "Gas-liquid ratio must be positive.");
    }
}
