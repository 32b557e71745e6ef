namespace Mimebex.Engineering.Process.Flowsheet;

/// <summary>
/// The default device for a tear: a secant acceleration applied to the assumed and
/// calculated streams.
///
/// For each packed variable, with <c>x</c> the assumed value and <c>g</c> the
/// calculated one:
///
/// - a move at or below its threshold (the variable's own convergence tolerance) gives
///   <c>q = 0</c> and so <c>s = 0</c>, leaving the calculated value unchanged;
/// - otherwise <c>s = q / (q - 1)</c>, with <c>q = dg / dx</c>.
///
/// <c>q &lt; 0</c> clamps <c>s</c> to <c>[0, 1]</c>; <c>q &gt;= 0</c> clamps <c>s</c> to
/// <c>[QMinimum, QMaximum]</c>.
/// </summary>
public sealed class WegsteinAccelerator : IConvergenceAccelerator
    {
    /// <summary>
    /// Counts Step calls since the last Reset. Delay and Interval are measured against it.
    /// </summary>
    private int _calls;

    private double[]? _previousX;
    private double[]? _previousG;

    /// <summary>
    /// Uses the defaults: <c>[-5, 0]</c> on the secant clamp, <c>Delay = 2</c>,
    /// <c>Interval = 1</c>.
    /// </summary>
    public WegsteinAccelerator()
        : this(-5d, 0d, 2, 1)
        {
        }

    /// <exception cref="ArgumentOutOfRangeException">
    /// A bound is not finite, the bounds are unordered, or <c>Delay</c> is negative or
    /// <c>Interval</c> is below 1. Stated at construction.
    /// </exception>
    public WegsteinAccelerator(double qMinimum, double qMaximum, int delay, int interval)
        {
        if (!double.IsFinite(qMinimum) || !double.IsFinite(qMaximum) || qMinimum > qMaximum)
            {
            throw new ArgumentOutOfRangeException(nameof(qMinimum), "Wegstein q bounds must be finite and ordered.");
            }

        if (delay < 0)
            {
            throw new ArgumentOutOfRangeException(nameof(delay), "The Wegstein delay cannot be negative.");
            }

        if (interval < 1)
            {
            throw new ArgumentOutOfRangeException(nameof(interval), "The Wegstein interval must be at least 1.");
            }

        this.QMinimum = qMinimum;
        this.QMaximum = qMaximum;
        this.Delay = delay;
        this.Interval = interval;
        }

    public string Name => "Wegstein";

    public double QMinimum { get; }

    public double QMaximum { get; }

    /// <summary>
    /// The number of early calls that return the calculated vector unchanged.
    /// </summary>
    public int Delay { get; }

    /// <summary>
    /// The period of acceleration after the delay.
    /// </summary>
    public int Interval { get; }

    public void Reset()
        {
        this._calls = 0;
        this._previousX = null;
        this._previousG = null;
        }

    /// <inheritdoc />
    public double[] Next(double[] assumed, double[] calculated)
        {
        ArgumentNullException.ThrowIfNull(assumed);
        ArgumentNullException.ThrowIfNull(calculated);

        if (assumed.Length != calculated.Length)
            {
            throw new ArgumentException("Wegstein needs assumed and calculated vectors of the same length.", nameof(calculated));
            }

        // A history of another length described a different tear set, so it is discarded.
        if (this._previousX is not null && this._previousX.Length != assumed.Length)
            {
            this.Reset();
            }

        return this.Step(assumed, calculated, moved: null);
        }

    private double[] Step(double[] assumed, double[] calculated, double[]? moved)
        {
        this._calls++;

        double[] next;
        // The first call after a Reset never accelerates, because there is no history. With Delay
        // 2 and Interval 1, calls 1 and 2 return g and call 3 onward accelerates. With Interval 2,
        // only calls 4, 6, and so on accelerate.
        if (this._previousX is not null && this._calls > this.Delay && (this._calls - this.Delay) % this.Interval == 0)
            {
            next = this.Accelerate(assumed, calculated, moved);
            }
        else
            {
            next = (double[])calculated.Clone();
            }

        // History advances on every call, accelerated or not, so the next secant always uses the
        // latest pair.
        this._previousX = (double[])assumed.Clone();
        this._previousG = (double[])calculated.Clone();
        return next;
        }

    /// <summary>
    /// Packs the tears, steps with each variable's move threshold taken from the
    /// tolerances, and realises the proposed vector back into streams.
    /// </summary>
    public IReadOnlyList<MaterialStream> Next(
        IReadOnlyList<MaterialStream> assumed,
        IReadOnlyList<MaterialStream> calculated,
        TearTolerances tolerances)
        {
        ArgumentNullException.ThrowIfNull(assumed);
        ArgumentNullException.ThrowIfNull(calculated);
        ArgumentNullException.ThrowIfNull(tolerances);

        TearVector.RequireSameShape(assumed, calculated);

        var previousX = TearVector.Pack(assumed);

        // A packed length that differs from the stored history means a different tear set, so the
        // history is cleared.
        if (this._previousX is not null && this._previousX.Length != previousX.Length)
            {
            this.Reset();
            }

        var next = this.Step(previousX, TearVector.Pack(calculated), TearVector.MoveThresholds(assumed, calculated, tolerances));

        return TearVector.Realize(calculated, next);
        }

    /// <summary>
    /// Applies the secant acceleration, component by component.
    ///
    /// The move <c>x - previousX</c> is compared against its own threshold — the variable's
    /// convergence tolerance where one was supplied, <c>1e-15</c> otherwise. A move at or
    /// below it gives <c>q = 0</c> and so <c>s = 0</c>: the value <i>is</i> the calculated
    /// value. A <c>q</c> within <c>1e-10</c> of one uses <see cref="QMinimum"/>, and a
    /// non-finite <c>s</c> falls back to 0.
    /// </summary>
    private double[] Accelerate(double[] assumed, double[] calculated, double[]? moved)
        {
        var next = new double[assumed.Length];

        for (var i = 0; i < assumed.Length; i++)
            {
            var dx = assumed[i] - this._previousX![i];
            var dg = calculated[i] - this._previousG![i];

            var threshold = moved is null ? 1e-15 : moved[i];
            // A move at or below the threshold forces q = 0, which gives s = 0 and the calculated
            // value.
            var q = Math.Abs(dx) > threshold ? dg / dx : 0d;

            double s;
            // With q near 1, q / (q - 1) would divide by nearly zero.
            if (Math.Abs(q - 1d) <= 1e-10)
                {
                s = this.QMinimum;
                }
            else
                {
                // q = 0.5 gives s = -1. q = 0.9 gives s = -9, which the default bounds clamp to
                // -5.
                s = q / (q - 1d);
                }

            // For q < 0 the formula already lies in (0, 1); q = -1 gives s = 0.5. For q >= 0 the
            // configured bounds apply.
            s = q < 0d
                ? Math.Clamp(s, 0d, 1d)
                : Math.Clamp(s, this.QMinimum, this.QMaximum);

            // A NaN q passes through the clamp as NaN, so it is replaced by 0, meaning the
            // calculated value.
            if (!double.IsFinite(s))
                {
                s = 0d;
                }

            // s = 0 gives g. A negative s extrapolates past g away from x.
            next[i] = s * assumed[i] + (1d - s) * calculated[i];
            }

        return next;
        }
    }
