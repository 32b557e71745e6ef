using Mimebex.Numerics;

namespace Mimebex.Engineering.Thermodynamics.Helmholtz;

/// <summary>
/// Thrown when no physical density root can be found for a state given by
/// temperature and pressure.
/// </summary>
public sealed class NoDensityRootException : ConvergenceException
{
    /// <summary>
    /// Temperature and pressure are kept so that a caller can report or retry the exact state that
    /// had no density root.
    /// </summary>
    public NoDensityRootException(double temperature, double pressure, string message)
        : base(message)
    {
        Temperature = temperature;
        Pressure = pressure;
    }

    /// <summary>The temperature of the state.</summary>
    public double Temperature { get; }

    /// <summary>The pressure of the state.</summary>
    public double Pressure { get; }
}
