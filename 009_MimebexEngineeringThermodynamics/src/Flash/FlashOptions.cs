using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Thermodynamics.Flash;

/// <summary>
/// Chooses how many phases the flash is willing to find, with defaults that route
/// between the stability-checked multiphase solver and the legacy two-phase path.
/// </summary>
public sealed record FlashOptions
{
    /// <summary>
    /// The feed water mole fraction above which a third phase is allowed when
    /// <see cref="MaxPhases"/> is unset and the stability-checked path is used.
    /// </summary>
    public const double WaterThreshold = 1e-3;

    /// <summary>
    /// The most phases the result may contain, or <see langword="null"/> to decide from the
    /// feed. Between 2 and <c>C + 2</c>.
    /// </summary>
    public int? MaxPhases { get; init; }

    /// <summary>Whether to probe for an aqueous phase first. Default <see langword="true"/>.</summary>
    public bool AqueousTrialFirst { get; init; } = true;

    /// <summary>Convergence tolerance.</summary>
    public double Tolerance { get; init; } = 1e-10;

    /// <summary>Iteration budget.</summary>
    public int MaxIterations { get; init; } = 500;

    /// <summary>Damping factor applied to each step, kept in (0, 1].</summary>
    public double Alpha { get; init; } = 1.0;

    /// <summary>
    /// Route through the stability-checked multiphase solver instead of the legacy
    /// two-phase path. Default <see langword="true"/>.
    /// </summary>
    public bool UseMichelsenStability { get; init; } = true;

    /// <summary>Whether to perform stability analysis. Default <see langword="false"/>.</summary>
    public bool PerformStabilityTest { get; init; }

    /// <summary>
    /// Maximum successive-substitution iterations spent driving each Michelsen trial
    /// to stationarity in the stability analysis (earlier/internal revisions
    /// conflated <c>Rachford-Rice</c> and <c>Michelsen</c> iteration counts the
    /// same way).
    /// </summary>
    public int MaxStabilityIterations { get; init; } = 200;

    /// <summary>Default options.</summary>
    public static FlashOptions Auto { get; } = new();

    /// <summary>
    /// Flash options suitable for production process simulation.
    /// </summary>
    public static FlashOptions Production { get; } = new()
    {
        Tolerance = 1e-8,
        MaxIterations = 100,
        PerformStabilityTest = true
    };

    /// <summary>
    /// Flash options optimized for speed with acceptable accuracy.
    /// </summary>
    public static FlashOptions FastApproximate { get; } = new()
    {
        Tolerance = 1e-4,
        MaxIterations = 20,
        PerformStabilityTest = false
    };

    /// <summary>Force a two-phase split even for mixtures that suggest otherwise.</summary>
    public static FlashOptions TwoPhase { get; } = new() { MaxPhases = 2 };

    /// <summary>Allow up to three phases.</summary>
    public static FlashOptions ThreePhase { get; } = new() { MaxPhases = 3 };

    /// <summary>Allow up to <paramref name="maxPhases"/> phases.</summary>
    /// <param name="maxPhases">The most phases the result may contain.</param>
    public static FlashOptions Multiphase(int maxPhases) => new() { MaxPhases = maxPhases };

    /// <summary>
    /// The most phases the flash may return: 2 on the legacy path, the cap when
    /// <see cref="MaxPhases"/> is set, and otherwise 3 when the feed's water fraction
    /// exceeds <see cref="WaterThreshold"/>, else 2.
    /// </summary>
    internal int ResolveMaxPhases(Component[] components, double[] z)
    {
        // The legacy path always returns 2 and ignores MaxPhases. Validate rejects a MaxPhases
        // above 2 on this path, so that request is never quietly narrowed here.
        if (!UseMichelsenStability)
            return 2;

        // An explicit cap takes precedence over the water test, even for a feed with no water at
        // all.
        if (MaxPhases is { } cap)
            return cap;

        // The test is strict. A water fraction of exactly 1e-3 gives 2 phases, 0.002 gives 3, and
        // a feed without water counts as 0 and gives 2.
        return WaterFraction(components, z) > WaterThreshold
            ? 3
            : 2;
    }

    internal void Validate(int componentCount)
    {
        // For a 3-component feed the allowed range is 2 to 5.
        if (MaxPhases is { } p && (p < 2 || p > componentCount + 2))
            throw new ArgumentOutOfRangeException(nameof(MaxPhases), p,
                $"MaxPhases must be between 2 and C + 2 = {componentCount + 2} for a {componentCount}-component feed.");

        // This negated form rejects NaN as well as zero and negative values.
        if (!(Tolerance > 0))
            throw new ArgumentOutOfRangeException(nameof(Tolerance), Tolerance, "Tolerance must be positive.");
        if (MaxIterations < 1)
            throw new ArgumentOutOfRangeException(nameof(MaxIterations), MaxIterations, "MaxIterations must be at least 1.");
        // The bounds are (0, 1]: 1 passes, 0 and NaN fail.
        if (!(Alpha > 0) || !(Alpha <= 1))
            throw new ArgumentOutOfRangeException(nameof(Alpha), Alpha, "Alpha must be in (0, 1].");

        // This is checked after the range test, so a MaxPhases that is both out of range and used
        // on the legacy path reports the range error.
        if (!UseMichelsenStability && MaxPhases is { } requested && requested > 2)
            throw new ArgumentOutOfRangeException(nameof(MaxPhases), MaxPhases,
                "The legacy Wilson path (UseMichelsenStability = false) finds two phases at most; " +
                "a larger MaxPhases needs the stability-checked path.");
    }

    /// <summary>
    /// Index of the feed's water component, or -1 when there is none. Compares the
    /// database name where the component is known, else the component's own name.
    /// </summary>
    internal static int WaterIndex(Component[] components)
    {
        // The first match wins, and any later water entry is ignored.
        for (int i = 0; i < components.Length; i++)
        {
            // A component listed under another name still counts as water when the database entry
            // it resolves to is named water.
            var name = ComponentDatabase.TryGet(components[i].Name, out var c)
                ? c.Name
                : components[i].Name;

            // Ordinal case-insensitive matching accepts "Water" and "WATER", and the result does
            // not depend on the current culture.
            if (string.Equals(name, "water", StringComparison.OrdinalIgnoreCase))
                return i;
        }
        return -1;
    }

    static double WaterFraction(Component[] components, double[] z)
    {
        int i = WaterIndex(components);
        // z is read in component order, so it must be indexed the same way as components.
        return i < 0 ? 0.0 : z[i];
    }
}
