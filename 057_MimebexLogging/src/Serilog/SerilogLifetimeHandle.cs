using Serilog;
using Serilog.Core;

namespace Mimebex.Logging.Serilog;

/// <summary>
/// Manages the lifetime of the Serilog root logger.
/// Registered as a singleton via DI to ensure disposal on shutdown.
/// </summary>
public sealed class SerilogLifetimeHandle : IDisposable
{
    private readonly Logger _rootLogger;
    private bool _disposed;

    public SerilogLifetimeHandle(Logger rootLogger)
    {
        _rootLogger = rootLogger ?? throw new ArgumentNullException(nameof(rootLogger));
    }

    public void Dispose()
    {
        // Dispose can be reached from both the ProcessExit handler and container disposal, so the
        // flag turns the second call into a no-op.
        if (_disposed) return;
        _disposed = true;
        _rootLogger.Dispose();
    }
}
