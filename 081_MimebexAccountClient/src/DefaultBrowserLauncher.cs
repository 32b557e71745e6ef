using System.Diagnostics;

namespace Mimebex.Account.Client;

/// <summary>Opens the URL with the operating system's default browser.</summary>
public sealed class DefaultBrowserLauncher : IBrowserLauncher
{
    public Task LaunchAsync(string url, CancellationToken ct = default)
    {
        if (string.IsNullOrEmpty(url))
            throw new ArgumentException("URL must be non-empty.", nameof(url));
        ct.ThrowIfCancellationRequested();

        // UseShellExecute hands the URL to the shell, which picks the default browser.
        using var _ = Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        return Task.CompletedTask;
    }
}
