namespace Mimebex.XllExpress.DataSources;

/// <summary>Signals whether content refreshes may run.</summary>
public interface IContentRefreshGate
{
    /// <summary>Whether refreshes may run now.</summary>
    bool IsReady { get; }

    /// <summary>Raised when <see cref="IsReady"/> changes.</summary>
    event EventHandler ReadyChanged;
}
