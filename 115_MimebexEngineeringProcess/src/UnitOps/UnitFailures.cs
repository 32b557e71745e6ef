namespace Mimebex.Engineering.Process.UnitOps;

/// <summary>
/// Translates the failures a library routine raises while a unit answers into
/// the one failure a caller catches.
/// </summary>
internal static class UnitFailures
{
    // A failure that already names where it happened passes through; one that
    // does not is named here, with the unit and the port, and its cause kept.
    internal static T Call<T>(string unit, string port, Func<T> run)
    {
        try
        {
            return run();
        }
        catch (UnitOperationException)
        {
            // A bare throw keeps the stack trace, and the failure is not wrapped a second time.
            throw;
        }
        catch (OperationCanceledException)
        {
            // Cancellation reaches the caller as cancellation, not as a rejected inlet.
            throw;
        }
        catch (Exception ex) when (ex is ArgumentException or InvalidOperationException)
        {
            // The original exception is kept as the inner exception. Exception types other than
            // these propagate unwrapped.
            throw new UnitOperationException(unit, port,
                $"{unit} on port '{port}' rejected the inlet. {ex.Message}", ex);
        }
    }
}
