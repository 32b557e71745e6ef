namespace Mimebex.Features;

/// <summary>
/// The single place in this package where <c>#if DEBUG</c> is allowed to appear, rather than each
/// consumer re-implementing its own "is this a debug build" check.
/// </summary>
/// <remarks>
/// <para>
/// <b>Why this is a <c>const</c>, not <c>System.Diagnostics.Debugger.IsAttached</c> or a launch
/// argument</b>: a debug build must force-enable the same set of flags whether or not
/// a debugger happens to be attached at that moment, and whether or not it was launched by a script
/// rather than double-clicked — that state can change mid-session for reasons unrelated to any flag,
/// which would make a debugger-attach signal unsuitable for a per-feature gate. A build
/// configuration is a property of the shipped binary, not of anything a customer or operator did to one
/// specific running process.
/// </para>
/// <para>
/// Intentionally the only public member of this class: this package exposes no generic
/// "build configuration" abstraction (e.g. an <c>IHostEnvironment</c>-style interface).
/// </para>
/// </remarks>
public static class BuildFlags
{
    /// <summary>True when this <i>package</i> itself was compiled with
    /// <c>#if DEBUG</c> — the value <see cref="FeatureContext.Create"/> stamps into
    /// <see cref="FeatureContext.IsDebug"/>; a consuming application that needs its own debug signal
    /// constructs the context directly.</summary>
    public const bool IsDebug =
#if DEBUG
        true;
#else
        false;
#endif
}
