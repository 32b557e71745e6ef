namespace Mimebex.Engineering.Process.Flowsheet;

/// <summary>Chooses which streams to open so that the flowsheet's feedback groups can be
/// evaluated once in order. <see cref="TearPreference"/> records script intent; this
/// interface supplies the independent selection algorithm.</summary>
public interface ITearSelector
    {
    /// <summary>
    /// Returns component-local indices in <paramref name="edges"/>. The caller passes only
    /// stream edges whose effective preference is <see cref="TearPreference.Automatic"/>
    /// or <see cref="TearPreference.Tear"/>.
    /// </summary>
    IReadOnlyList<int> Select(int nodeCount, IReadOnlyList<TearCandidate> edges);
    }
