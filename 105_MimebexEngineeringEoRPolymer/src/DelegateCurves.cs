/*
 * Adapts the aqueous water-cut function and arbitrary delegates to IFractionalFlowCurve as
 * readonly structs. Generic tangent searches constrained to struct curves can then take either one
 * by in reference.
 */
using Mimebex.Engineering.Core.Displacement;
using Mimebex.Engineering.Core.Measures;

namespace Mimebex.Engineering.EoR.Polymer;

/// <summary>
/// Binds the phase viscosities and rock once, so At needs only the saturation.
/// </summary>
internal readonly struct WaterCutCurve : IFractionalFlowCurve
{
    private readonly Viscosity aqueousViscosity;
    private readonly Viscosity oilViscosity;
    private readonly CoreyWaterOil rock;

    public WaterCutCurve(Viscosity aqueousViscosity, Viscosity oilViscosity, CoreyWaterOil rock)
    {
        this.aqueousViscosity = aqueousViscosity;
        this.oilViscosity = oilViscosity;
        this.rock = rock;
    }

    public double At(double saturation)
        => FractionalFlow.WaterCut(saturation, aqueousViscosity, oilViscosity, rock);
}

/// <summary>
/// Wraps a delegate so that WelgeRecovery can feed any water-cut function into the
/// struct-constrained tangent search.
/// </summary>
internal readonly struct FuncCurve : IFractionalFlowCurve
{
    private readonly Func<double, double> fractionalFlow;

    public FuncCurve(Func<double, double> fractionalFlow)
        => this.fractionalFlow = fractionalFlow;

    public double At(double saturation) => fractionalFlow(saturation);
}
