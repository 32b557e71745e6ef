using Mimebex.Engineering.Core.Measures;

namespace Mimebex.Engineering.VFP.Models;

/// <summary>
/// The fluid, flow and pipe state the pressure-gradient correlations
/// (<see cref="BeggsBrill"/>, <see cref="Ansari"/>) consume — evaluated at one node
/// of the well, at a given flow rate for the current <c>THP</c>.
/// </summary>
/// <remarks>
/// <para>
/// <b>One sign convention.</b> Every angle in this API is measured from horizontal
/// (<c>+90°</c> vertical-up, <c>0°</c> horizontal, <c>−90°</c> vertical-down).
/// </para>
/// <para>
/// Deliberately an immutable value type: it is copied by value and carries no
/// reference fields.
/// </para>
/// </remarks>
public readonly record struct FlowConditions(
    double LiquidVelocityFtPerS,
    double GasVelocityFtPerS,
    double MixtureVelocityFtPerS,
    double LiquidInputFraction,
    double LiquidHoldup,
    double LiquidDensityLbPerFt3,
    double GasDensityLbPerFt3,
    double LiquidViscosityCP,
    double GasViscosityCP,
    double SurfaceTensionDynesPerCm,
    double DiameterFeet,
    double AngleDegrees,
    double RoughnessDmnl)
{
    // ---------------------------------------------------- explicit values

    /// <summary>Superficial liquid velocity, ft/s.</summary>
    public double LiquidVelocityFtPerS { get; init; } = LiquidVelocityFtPerS;

    /// <summary>Superficial gas velocity, ft/s.</summary>
    public double GasVelocityFtPerS { get; init; } = GasVelocityFtPerS;

    /// <summary><c>Vm = Vsl + Vsg</c>, ft/s.</summary>
    public double MixtureVelocityFtPerS { get; init; } = MixtureVelocityFtPerS;

    /// <summary><c>λ0L</c>, no-slip volume fraction of liquid at the conditions,
    /// i.e. <c>Vsl / Vm</c>.</summary>
    public double LiquidInputFraction { get; init; } = LiquidInputFraction;

    /// <summary>Liquid holdup <c>EL</c>, the in-situ liquid volume fraction.</summary>
    public double LiquidHoldup { get; init; } = LiquidHoldup;

    /// <summary>
    /// Phase densities in lb/ft3. The no-slip mixture density weights them by λ0L and the in-situ
    /// one by EL. With λ0L 0.4, EL 0.7, ρL 50 and ρG 5, no-slip is 20 + 3 = 23 and in-situ is 35 +
    /// 1.5 = 36.5 lb/ft3.
    /// </summary>
    public double LiquidDensityLbPerFt3 { get; init; } = LiquidDensityLbPerFt3;
    public double GasDensityLbPerFt3 { get; init; } = GasDensityLbPerFt3;
    /// <summary>
    /// Phase viscosities in cP. The mixture viscosities below blend them the same linear way as the
    /// densities, by volume fraction.
    /// </summary>
    public double LiquidViscosityCP { get; init; } = LiquidViscosityCP;
    public double GasViscosityCP { get; init; } = GasViscosityCP;

    /// <summary>Liquid-gas interfacial tension, dyne/cm.</summary>
    public double SurfaceTensionDynesPerCm { get; init; } = SurfaceTensionDynesPerCm;

    /// <summary>Pipe inside diameter, feet.</summary>
    public double DiameterFeet { get; init; } = DiameterFeet;

    /// <summary>Pipe inclination from horizontal, degrees — positive is
    /// upward, negative downward.</summary>
    public double AngleDegrees { get; init; } = AngleDegrees;

    /// <summary>Pipe roughness, dimensionless (relative roughness).</summary>
    public double RoughnessDmnl { get; init; } = RoughnessDmnl;

    // ---------------------------------------------------- derived values

    /// <summary><c>Vsg / Vm</c> — the mirror of <see cref="LiquidInputFraction"/>.</summary>
    public double GasInputFraction => 1.0 - LiquidInputFraction;

    /// <summary>Gas holdup <c>EG = 1 - EL</c>.</summary>
    public double GasHoldup => 1.0 - LiquidHoldup;

    /// <summary>No-slip mixture density — input-volume weighted, for Beggs &amp; Brill's
    /// no-slip Reynolds number.</summary>
    public double NoSlipDensityLbPerFt3
        => (LiquidInputFraction * LiquidDensityLbPerFt3) + (GasInputFraction * GasDensityLbPerFt3);

    /// <summary>In-situ mixture density — holdup weighted, for the gravity
    /// (hydrostatic) term.</summary>
    public double InSituDensityLbPerFt3
        => (LiquidHoldup * LiquidDensityLbPerFt3) + (GasHoldup * GasDensityLbPerFt3);

    /// <summary>
    /// No-slip mixture viscosity, weighted by λ0L and 1 − λ0L like NoSlipDensityLbPerFt3. With λ0L
    /// 0.4, μL 2 and μG 0.02 it is 0.8 + 0.012 = 0.812 cP. The weights sum to one for any λ0L, but
    /// the result lies between the two phase viscosities only while λ0L stays within 0..1.
    /// </summary>
    public double NoSlipViscosityCP
        => (LiquidInputFraction * LiquidViscosityCP) + (GasInputFraction * GasViscosityCP);

    /// <summary>
    /// In-situ mixture viscosity, weighted by EL and 1 − EL like InSituDensityLbPerFt3. With EL
    /// 0.7, μL 2 and μG 0.02 it is 1.4 + 0.006 = 1.406 cP. The same 0..1 range rule applies to EL.
    /// </summary>
    public double InSituViscosityCP
        => (LiquidHoldup * LiquidViscosityCP) + (GasHoldup * GasViscosityCP);

    /// <summary>Ratio of superficial liquid to superficial gas velocity.</summary>
    public double VelocityRatio => LiquidVelocityFtPerS / GasVelocityFtPerS;

    // ---------------------------------------------------- typed accessors

    /// <summary>No-slip mixture density, as a typed <see cref="Density"/> — <see cref="NoSlipDensityLbPerFt3"/> with its dimension attached.</summary>
    public Density NoSlipDensity => Density.FromLbPerFt3(NoSlipDensityLbPerFt3);

    /// <summary>In-situ mixture density, typed — <see cref="InSituDensityLbPerFt3"/>.</summary>
    public Density InSituDensity => Density.FromLbPerFt3(InSituDensityLbPerFt3);

    /// <summary>No-slip viscosity, typed — <see cref="NoSlipViscosityCP"/>.</summary>
    public Viscosity NoSlipViscosity => Viscosity.FromCP(NoSlipViscosityCP);

    /// <summary>In-situ viscosity, typed — <see cref="InSituViscosityCP"/>.</summary>
    public Viscosity InSituViscosity => Viscosity.FromCP(InSituViscosityCP);

    // Typed accessors for the raw phase properties this record carries — so any
    // caller holding a FlowConditions can read LiquidDensity / GasDensity /
    // LiquidViscosity / GasViscosity / SurfaceTension / Diameter / Angle / Roughness
    // without re-wrapping the LbPerFt3 / CP / DynesPerCm / Feet / Degrees / Dmnl fields.
    /// <summary>Liquid density, typed — <see cref="LiquidDensityLbPerFt3"/>.</summary>
    public Density LiquidDensity => Density.FromLbPerFt3(LiquidDensityLbPerFt3);

    /// <summary>Gas density, typed — <see cref="GasDensityLbPerFt3"/>.</summary>
    public Density GasDensity => Density.FromLbPerFt3(GasDensityLbPerFt3);

    /// <summary>Liquid viscosity, typed — <see cref="LiquidViscosityCP"/>.</summary>
    public Viscosity LiquidViscosity => Viscosity.FromCP(LiquidViscosityCP);

    /// <summary>Gas viscosity, typed — <see cref="GasViscosityCP"/>.</summary>
    public Viscosity GasViscosity => Viscosity.FromCP(GasViscosityCP);

    /// <summary>Liquid-gas surface tension, typed — <see cref="SurfaceTensionDynesPerCm"/>.</summary>
    public InterfacialTension SurfaceTension => InterfacialTension.FromDynesPerCm(SurfaceTensionDynesPerCm);

    /// <summary>Pipe inside diameter, typed — <see cref="DiameterFeet"/>.</summary>
    public Length Diameter => Length.FromFeet(DiameterFeet);

    /// <summary>Pipe inclination from horizontal, typed — <see cref="AngleDegrees"/>.</summary>
    public Angle Angle => Angle.FromDegrees(AngleDegrees);

    /// <summary>Pipe roughness, typed — <see cref="RoughnessDmnl"/>.</summary>
    public Roughness Roughness => Roughness.From(RoughnessDmnl);

    /// <summary>Superficial liquid velocity, typed — <see cref="LiquidVelocityFtPerS"/>.</summary>
    public Velocity LiquidVelocity => Velocity.FromFtPerS(LiquidVelocityFtPerS);

    /// <summary>Superficial gas velocity, typed — <see cref="GasVelocityFtPerS"/>.</summary>
    public Velocity GasVelocity => Velocity.FromFtPerS(GasVelocityFtPerS);

    /// <summary>Mixture velocity, typed — <see cref="MixtureVelocityFtPerS"/>.</summary>
    public Velocity MixtureVelocity => Velocity.FromFtPerS(MixtureVelocityFtPerS);
}
