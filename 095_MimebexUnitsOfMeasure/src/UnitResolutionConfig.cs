using System.Threading;

#pragma warning disable CA1822 // static is not a better choice than instance here

namespace Mimebex.UnitsOfMeasure;

/// <summary>
/// Global configuration for unit-string recognition.
/// </summary>
public sealed class UnitResolutionConfig
{
    private volatile bool _allowPrefixSynthesis;
    private volatile bool _allowPhraseSynthesis;
    /// <summary>
    /// Bumped on every real change to either flag, so holders of an earlier value can tell that
    /// their cached results are stale.
    /// </summary>
    private int _generation;

    public UnitResolutionConfig() { }

    /// <summary>
    /// The process-wide configuration. Defaults to strict mode.
    /// </summary>
    public static UnitResolutionConfig Current { get; } = new UnitResolutionConfig();

    /// <summary>Gets or sets whether unknown SI prefix + known unit strings are synthesized.</summary>
    public bool AllowPrefixSynthesis
    {
        get => _allowPrefixSynthesis;
        set
        {
            // Re-assigning the current value returns early and neither bumps the generation nor
            // clears the cache.
            if (value == _allowPrefixSynthesis)
            {
                return;
            }

            _allowPrefixSynthesis = value;
            Invalidate();
        }
    }

    /// <summary>Gets or sets whether unknown product/division phrases are synthesized.</summary>
    public bool AllowPhraseSynthesis
    {
        get => _allowPhraseSynthesis;
        set
        {
            if (value == _allowPhraseSynthesis)
            {
                return;
            }

            _allowPhraseSynthesis = value;
            Invalidate();
        }
    }

    /// <summary>Gets a value indicating whether both synthesis rules are disabled.</summary>
    public bool IsStrict => !_allowPrefixSynthesis && !_allowPhraseSynthesis;

    /// <summary>Restores strict mode.</summary>
    public void Reset()
    {
        // Each setter invalidates on its own, so a reset from both flags enabled bumps the
        // generation twice.
        AllowPrefixSynthesis = false;
        AllowPhraseSynthesis = false;
    }

    internal int Generation => Volatile.Read(ref _generation);

    private void Invalidate()
    {
        Interlocked.Increment(ref _generation);
        // Only the shared Current instance clears the converter's resolution cache; other
        // instances just advance their own generation.
        if (ReferenceEquals(this, Current))
        {
            UnitConverter.ClearResolutionCache();
        }
    }
}
