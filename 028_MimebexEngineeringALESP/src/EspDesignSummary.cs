namespace Mimebex.Engineering.AL.ESP;

/// <summary>
/// The headline figures of an electrical submersible pump installation, at its design condition.
/// </summary>
public record EspDesignSummary
{
    /// <summary>The rate the pump is meant to produce, in barrels of liquid per day.</summary>
    public double DesignRate { get; init; }

    /// <summary>Flowing bottomhole pressure at the design rate, in pounds per square inch.</summary>
    public double FlowingBhp { get; init; }

    /// <summary>Pressure at the pump intake, in pounds per square inch, gauge.</summary>
    public double PumpIntakePressure { get; init; }

    /// <summary>The head the pump must supply at the design rate, in feet.</summary>
    public double TotalDynamicHead { get; init; }

    /// <summary>The number of stages the design needs before any margin is added.</summary>
    public double StagesExact { get; init; }

    /// <summary>The number of stages the design calls for.</summary>
    public int StagesRequired { get; init; }

    /// <summary>Hydraulic horsepower.</summary>
    public double HydraulicHorsepower { get; init; }

    /// <summary>Brake horsepower, at the pump efficiency.</summary>
    public double BrakeHorsepower { get; init; }

    /// <summary>Horsepower the motor must deliver once losses are counted.</summary>
    public double MotorHorsepowerRequired { get; init; }

    /// <summary>Overall efficiency of the pump at the design rate, as a fraction.</summary>
    public double PumpEfficiency { get; init; }
}
