namespace Mimebex.Engineering.Thermodynamics.Experiments;

/// <summary>
/// The two-stage separator-train optimum: the first-stage pressure found, the objective
/// there and at the bounds of the searched pressure range, the shape of the optimum and
/// the separator result at it.
/// </summary>
public readonly record struct SeparatorTrainOptimum(
    double FirstStagePressure,
    double Objective,
    double ObjectiveAtLowerBound,
    double ObjectiveAtUpperBound,
    double PressureLowerBound,
    double PressureUpperBound,
    SeparatorOptimumShape Shape,
    SeparatorTestResult AtOptimum);
