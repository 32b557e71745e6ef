namespace Mimebex.Engineering.Thermodynamics.Envelopes.CriticalPoint;

/// <summary>
/// Outcome of a critical-point calculation.
/// </summary>
/// <param name="Tc">Critical temperature [K]. <see cref="double.NaN"/> when not converged.</param>
/// <param name="Pc">Critical pressure [Pa]. <see cref="double.NaN"/> when not converged.</param>
/// <param name="Kind">How the point was obtained.</param>
/// <param name="Vc">
/// Critical molar volume [m³/mol] when the calculation has one. <see langword="null"/> for methods that
/// work purely in intensive-variable space.
/// </param>
/// <param name="Converged"><see langword="true"/> when the calculation found a real critical point.</param>
/// <param name="Iterations">Iterations consumed by the method that produced this result.</param>
/// <param name="Method">Name of the solver that produced this result.</param>
public readonly record struct CriticalPointResult(
    double Tc,
    double Pc,
    CriticalPointKind Kind,
    double? Vc = null,
    bool Converged = true,
    int Iterations = 0,
    string Method = "Unknown")
{
    /// <summary>
    /// Result of a calculation that did not converge: both critical temperature and pressure set to
    /// <see cref="double.NaN"/> and <see cref="Converged"/> set to <see langword="false"/>. Callers should
    /// check <see cref="Converged"/> before using <see cref="Tc"/> or <see cref="Pc"/>.
    /// </summary>
    public static CriticalPointResult NotConverged(CriticalPointKind kind, int iterations, string method) =>
        new(double.NaN, double.NaN, kind, Vc: null, Converged: false, Iterations: iterations, Method: method);

    /// <summary>
    /// Critical compressibility factor <i>Z</i><sub>c</sub> = <i>P</i><sub>c</sub>·<i>V</i><sub>c</sub>/(<i>R</i>·<i>T</i><sub>c</sub>),
    /// or <see langword="null"/> when <see cref="Vc"/> is unknown.
    /// </summary>
    public double? Zc => Vc is { } v && Tc > 0 ? Pc * v / (8.314462618 * Tc) : null;

    /// <inheritdoc />
    public override string ToString() => Converged
        ? Vc is { } v
            ? $"Tc={Tc:F2} K, Pc={Pc / 1e5:F3} bar, Vc={v * 1e6:F2} cm³/mol ({Method})"
            : $"Tc={Tc:F2} K, Pc={Pc / 1e5:F3} bar ({Method})"
        : $"Not converged ({Method})";
}
