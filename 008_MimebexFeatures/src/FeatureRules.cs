namespace Mimebex.Features;

/// <summary>
/// The built-in <see cref="IFeatureRule"/> catalog: the complete set of named rule shapes this package
/// offers.
/// </summary>
/// <remarks>
/// <para>
/// <b>Why each built-in is a named property/factory rather than a public class a caller instantiates
/// directly</b>: the stateless instances are singletons (see <see cref="Always"/>,
/// <see cref="Never"/>, <see cref="Debug"/>) — a caller composing a stateful rule (see e.g.
/// <see cref="FromVersion"/>, which captures its own parameter) never needs to see the concrete class
/// name at all, since <see cref="IFeatureRule"/> is the entire surface the rest of this package ever
/// touches.
/// </para>
/// </remarks>
public static class FeatureRules
{
    /// <summary>
    /// These rules hold no state, so one instance each is shared by every descriptor, and repeated
    /// reads of Always, Never or Debug return the same reference.
    /// </summary>
    private static readonly IFeatureRule AlwaysInstance = new AlwaysRule();
    private static readonly IFeatureRule NeverInstance = new NeverRule();
    private static readonly IFeatureRule DebugInstance = new DebugOnlyRule();

    /// <summary>A rule that is always <c>true</c> — for a feature intended to ship on for every
    /// customer.</summary>
    public static IFeatureRule Always => AlwaysInstance;

    /// <summary>A rule that is always <c>false</c>, in every build configuration.</summary>
    public static IFeatureRule Never => NeverInstance;

    /// <summary>A rule that is <c>true</c> only when <see cref="FeatureContext.IsDebug"/> is set.</summary>
    public static IFeatureRule Debug => DebugInstance;

    /// <summary><c>&gt;=</c> <paramref name="minVersion"/> (inclusive) — parsed once, here, and baked into
    /// the returned rule, so <see cref="IFeatureRule.Describe"/> never has to re-parse.</summary>
    /// <exception cref="FormatException"><paramref name="minVersion"/> is not parseable by
    /// <see cref="Version.TryParse(string?, out Version?)"/> — a programmer/declaration error, surfaced
    /// at declaration (catalog build) time, not deferred to a later evaluation.</exception>
    public static IFeatureRule FromVersion(string minVersion) => new MinVersionRule(ParseVersion(minVersion));

    /// <summary><c>since &lt;= appVersion &lt; until</c> — half-open, so a flag's start and end each get
    /// exactly one well-defined cutover, not two overlapping ones.</summary>
    /// <exception cref="FormatException">Either argument is not parseable — see
    /// <see cref="FromVersion"/>.</exception>
    /// <exception cref="ArgumentException"><paramref name="untilExclusive"/> is not strictly greater than
    /// <paramref name="sinceInclusive"/> — an empty or inverted range could never evaluate <c>true</c>
    /// under any <see cref="FeatureContext"/>, which is almost certainly a declaration error worth
    /// catching loudly rather than silently never turning on.</exception>
    public static IFeatureRule VersionRange(string sinceInclusive, string untilExclusive)
    {
        // Both strings are parsed before the range check, so a malformed string raises
        // FormatException even when the range would also be inverted.
        Version since = ParseVersion(sinceInclusive);
        Version until = ParseVersion(untilExclusive);
        return new VersionRangeRule(since, until);
    }

    /// <summary><c>startInclusive &lt;= context.UtcNow &lt; endExclusive</c> — calendar-date style
    /// cutover, for a cohort whose justification is "the window has opened" rather than "the app has
    /// been updated far enough".</summary>
    /// <exception cref="ArgumentException"><paramref name="endExclusive"/> is not after
    /// <paramref name="startInclusive"/> — see <see cref="VersionRange"/>'s inverted-range note.</exception>
    public static IFeatureRule DateWindow(DateTimeOffset startInclusive, DateTimeOffset endExclusive) =>
        new DateWindowRule(startInclusive, endExclusive);

    private static Version ParseVersion(string value)
    {
        // Null, empty or whitespace input throws ArgumentException (ArgumentNullException for
        // null) before TryParse, never FormatException.
        ArgumentException.ThrowIfNullOrWhiteSpace(value);
        // Version needs two to four numeric parts: "1" fails, "1.2" parses. Missing parts compare
        // below zero, so "1.2" is less than "1.2.0", and FromVersion("1.2.0") is false for an app
        // at 1.2.
        return Version.TryParse(value, out Version? parsed)
            ? parsed
            : throw new FormatException($"'{value}' is not a valid version string for a feature rule.");
    }

    /// <summary>See <see cref="FeatureRules.Always"/>.</summary>
    private sealed class AlwaysRule : IFeatureRule
    {
        public bool Evaluate(FeatureContext context) => true;
        public string Describe() => "always on";
    }

    /// <summary>See <see cref="FeatureRules.Never"/>.</summary>
    private sealed class NeverRule : IFeatureRule
    {
        public bool Evaluate(FeatureContext context) => false;
        public string Describe() => "always off";
    }

    /// <summary>See <see cref="FeatureRules.Debug"/>.</summary>
    private sealed class DebugOnlyRule : IFeatureRule
    {
        public bool Evaluate(FeatureContext context) => context.IsDebug;
        public string Describe() => "Debug builds only";
    }

    /// <summary>See <see cref="FeatureRules.FromVersion"/>.</summary>
    private sealed class MinVersionRule : IFeatureRule
    {
        private readonly Version _min;

        public MinVersionRule(Version min) => _min = min;

        public bool Evaluate(FeatureContext context) => context.AppVersion >= _min;
        public string Describe() => $"version >= {_min}";
    }

    /// <summary>See <see cref="FeatureRules.VersionRange"/>.</summary>
    private sealed class VersionRangeRule : IFeatureRule
    {
        private readonly Version _since;
        private readonly Version _until;

        public VersionRangeRule(Version since, Version until)
        {
            // Equal bounds are rejected too: VersionRange("2.0", "2.0") throws.
            if (until <= since)
            {
                throw new ArgumentException(
                    $"until ({until}) must be greater than since ({since}).",
                    nameof(until));
            }
            _since = since;
            _until = until;
        }

        /// <summary>
        /// Half-open: for VersionRange("1.0", "2.0"), versions 1.0 and 1.9.9 are in, and 2.0 is
        /// out.
        /// </summary>
        public bool Evaluate(FeatureContext context) =>
            context.AppVersion >= _since && context.AppVersion < _until;
        public string Describe() => $"version in [{_since}, {_until})";
    }

    /// <summary>See <see cref="FeatureRules.DateWindow"/>.</summary>
    private sealed class DateWindowRule : IFeatureRule
    {
        private readonly DateTimeOffset _start;
        private readonly DateTimeOffset _end;

        public DateWindowRule(DateTimeOffset start, DateTimeOffset end)
        {
            // end equal to start is rejected as well, since the window [start, start) could never
            // be true.
            if (end <= start)
            {
                throw new ArgumentException(
                    $"end ({end:o}) must be after start ({start:o}).",
                    nameof(end));
            }
            _start = start;
            _end = end;
        }

        /// <summary>
        /// DateTimeOffset compares by UTC instant, so bounds given in different offsets still form
        /// the intended window. The time of day counts, not just the date.
        /// </summary>
        public bool Evaluate(FeatureContext context) =>
            context.UtcNow >= _start && context.UtcNow < _end;
        /// <summary>
        /// Each bound prints in its own offset and without its time, so a window of a few hours can
        /// show the same date twice, and a non-UTC bound may show a different date than its UTC
        /// instant.
        /// </summary>
        public string Describe() => $"date in [{_start:yyyy-MM-dd}, {_end:yyyy-MM-dd})";
    }
}
