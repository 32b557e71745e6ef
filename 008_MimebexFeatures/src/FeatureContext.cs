namespace Mimebex.Features;

/// <summary>
/// The single, stable input to every <see cref="IFeatureRule"/> evaluation: everything a flag can
/// legitimately decide on, gathered once instead of read ad hoc from wherever a given check happens to
/// need it.
/// </summary>
/// <remarks>
/// <para>
/// <b>Why a context type at all, rather than each rule reading the app version,
/// <c>#if DEBUG</c>, <c>DateTimeOffset.UtcNow</c>, etc. itself</b>: a rule that reads process globals
/// directly can only ever be tested by real clock passage / a real build configuration / a real process
/// restart. Threading one fixed context through every evaluation makes "what did this flag see at
/// evaluation time" unambiguous, lets a test construct a context from known, hardcoded instants, and
/// keeps every rule type trivially pure (the decision depends only on its own captured constructor
/// arguments plus this one argument).
/// </para>
/// <para>
/// Built once, per evaluation batch, by whichever composition root owns the
/// <see cref="IFeatureCatalog"/> — typically via <see cref="Create"/>, which stamps <c>UtcNow</c> from
/// the system clock at the moment of the call.
/// </para>
/// </remarks>
/// <param name="AppVersion">This process's actual version — supplied by the composition root, never
/// read off this shared package itself.</param>
/// <param name="IsDebug">True for this app's debug/development build configuration — what
/// <see cref="FeatureRules.Debug"/> reads.</param>
/// <param name="Channel">Which update channel this app has selected, or <c>null</c> when the caller has
/// no such notion at all.</param>
/// <param name="UtcNow">The evaluation instant — injected here rather than read by individual rules.</param>
public sealed record FeatureContext(
    Version AppVersion,
    bool IsDebug,
    string? Channel,
    DateTimeOffset UtcNow)
{
    /// <summary>
    /// Creates a context stamped with the current system clock and <see cref="BuildFlags.IsDebug"/>.
    /// Most composition roots should prefer this over constructing the record directly.
    /// </summary>
    /// <param name="appVersion">See <see cref="AppVersion"/>.</param>
    /// <param name="channel">See <see cref="Channel"/>.</param>
    public static FeatureContext Create(Version appVersion, string? channel = null)
    {
        // The record's own constructor does no null check, so this factory is the only place a
        // null version is rejected up front.
        ArgumentNullException.ThrowIfNull(appVersion);
        // UtcNow is read once here. Every gate built over this context sees that same instant, so
        // a DateWindow rule evaluated through a singleton gate keeps its answer for the whole
        // process. IsDebug is this package's build configuration, not the calling application's.
        return new(appVersion, BuildFlags.IsDebug, channel, DateTimeOffset.UtcNow);
    }
}
