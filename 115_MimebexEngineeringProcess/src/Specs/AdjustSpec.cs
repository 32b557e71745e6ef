/*
 * Holds one adjust specification and checks each constructor argument as its property is
 * initialised, so an instance exists only with a name, three non-null delegates, a finite target,
 * a positive relative tolerance, a usable absolute tolerance and finite, strictly ordered bounds.
 * Read, Write and Measure are stored as given; the class never invokes them itself.
 */
namespace Mimebex.Engineering.Process.Specs;

using Mimebex.Engineering.Process.Flowsheet;

/// <summary>
/// An adjust spec: one flowsheet variable varied between its bounds until a measurement reaches a target.
/// </summary>
public sealed class AdjustSpec(
    string name,
    Func<Flowsheet, double> read,
    Func<Flowsheet, double, Flowsheet> write,
    Func<SolveResult, double> measure,
    double target,
    double tolerance,
    double minimum,
    double maximum,
    double absoluteTolerance = 0.0
)
{
    /// <summary>
    /// Property initialisers run in declaration order, so the first failing check from the top is
    /// the one reported; a blank name with a null read reports the name.
    /// </summary>
    public string Name { get; } = !string.IsNullOrWhiteSpace(name)
        ? name
        : throw new ArgumentException("An adjust spec needs a name.", nameof(name));

    public Func<Flowsheet, double> Read { get; } =
        read ?? throw new ArgumentNullException(nameof(read));

    public Func<Flowsheet, double, Flowsheet> Write { get; } =
        write ?? throw new ArgumentNullException(nameof(write));

    public Func<SolveResult, double> Measure { get; } =
        measure ?? throw new ArgumentNullException(nameof(measure));

    /// <summary>
    /// A NaN or infinite target fails here, before the absolute-tolerance check, which reads the
    /// raw target parameter to test for zero.
    /// </summary>
    public double Target { get; } = double.IsFinite(target)
        ? target
        : throw new ArgumentOutOfRangeException(nameof(target), "The target must be finite.");

    /// <summary>
    /// Relative acceptance, always positive: e.g. <c>0.002</c> is 0.2 % on the target.
    /// </summary>
    public double Tolerance { get; } = double.IsFinite(tolerance) && tolerance > 0
        ? tolerance
        : throw new ArgumentOutOfRangeException(nameof(tolerance), "The relative tolerance must be positive.");

    /// <summary>
    /// Absolute acceptance in the measurement's own units. A zero target needs it positive.
    /// </summary>
    public double AbsoluteTolerance { get; } = !double.IsFinite(absoluteTolerance) || absoluteTolerance < 0
        ? throw new ArgumentOutOfRangeException(nameof(absoluteTolerance), "The absolute tolerance must be zero or positive.")
        : absoluteTolerance == 0 && target == 0
            ? throw new ArgumentOutOfRangeException(nameof(absoluteTolerance), "A zero target needs a positive absolute tolerance.")
            : absoluteTolerance;

    /// <summary>
    /// This checks only that the value is finite; the ordering against the maximum is checked on
    /// Maximum.
    /// </summary>
    public double Minimum { get; } = double.IsFinite(minimum)
        ? minimum
        : throw new ArgumentOutOfRangeException(nameof(minimum), "Adjust bounds must be finite and ordered.");

    /// <summary>
    /// The order must be strict: a minimum of 5 with a maximum of 5, or with a maximum of 2, is
    /// rejected. A non-finite minimum never reaches this check because Minimum's initialiser throws
    /// first.
    /// </summary>
    public double Maximum { get; } = double.IsFinite(maximum) && minimum < maximum
        ? maximum
        : throw new ArgumentOutOfRangeException(nameof(minimum), "Adjust bounds must be finite and ordered.");
}
