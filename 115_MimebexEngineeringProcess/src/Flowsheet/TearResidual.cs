using System.Collections.Generic;

namespace Mimebex.Engineering.Process.Flowsheet;

/// <summary>
/// One recorded sweep residual: a tear stream's value after one pass and how
/// far it moved.
/// </summary>
public sealed class TearResidual
{
    /// <summary>
    /// Only this assembly builds residuals. The flow list is stored as passed, without a copy.
    /// </summary>
    internal TearResidual(
        string edge, int iteration, double temperature, double pressure,
        double enthalpy, double totalFlow, IReadOnlyList<double> componentFlows,
        double scaled,
        double? contraction, double error)
    {
        Edge = edge;
        Iteration = iteration;
        Temperature = temperature;
        Pressure = pressure;
        Enthalpy = enthalpy;
        TotalFlow = totalFlow;
        ComponentFlows = componentFlows;
        Scaled = scaled;
        Contraction = contraction;
        Error = error;
    }

    /// <summary>The tear edge's name.</summary>
    public string Edge { get; }

    /// <summary>The pass whose output produced this value.</summary>
    public int Iteration { get; }

    /// <summary>The tear stream's temperature.</summary>
    public double Temperature { get; }

    /// <summary>The tear stream's pressure.</summary>
    public double Pressure { get; }

    /// <summary>The tear stream's molar enthalpy.</summary>
    public double Enthalpy { get; }

    /// <summary>The tear stream's total molar flow.</summary>
    public double TotalFlow { get; }

    /// <summary>The tear stream's component molar flows.</summary>
    public IReadOnlyList<double> ComponentFlows { get; }

    /// <summary>The scaled residual that the solve measured for this value.</summary>
    public double Scaled { get; }

    /// <summary>The contraction applied to this value, or null when none was.</summary>
    public double? Contraction { get; }

    /// <summary>The tear edge's scaled residual against its own tolerance.</summary>
    public double Error { get; }
}
