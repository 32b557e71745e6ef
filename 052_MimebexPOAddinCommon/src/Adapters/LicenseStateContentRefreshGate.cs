/*
 * Gates content refresh on the licensing sign-in state, and raises ReadyChanged each time a
 * LicenseChangedMessage arrives on the messenger.
 */
using CommunityToolkit.Mvvm.Messaging;
using Mimebex.XllExpress.DataSources;
using Mimebex.XllExpress.Extensibility.Messages;
using Mimebex.XllExpress.Licensing;

namespace Mimebex.PO.Addin.Common.Adapters;

public sealed class LicenseStateContentRefreshGate : IContentRefreshGate, IDisposable
{
    private readonly ILicenseState _licenseState;
    private readonly IMessenger _messenger;

    public LicenseStateContentRefreshGate(ILicenseState licenseState, IMessenger messenger)
    {
        _licenseState = licenseState ?? throw new ArgumentNullException(nameof(licenseState));
        _messenger = messenger ?? throw new ArgumentNullException(nameof(messenger));

        // The static handler receives the gate as recipient, so it captures nothing; Dispose
        // removes this registration.
        _messenger.Register<LicenseStateContentRefreshGate, LicenseChangedMessage>(this, static (recipient, _) =>
            recipient.RaiseReadyChanged());
    }

    /// <summary>
    /// Read live from the license state; ReadyChanged fires on every license message, even when
    /// this value has not changed.
    /// </summary>
    public bool IsReady => _licenseState.IsSignedIn;

    public event EventHandler? ReadyChanged;

    private void RaiseReadyChanged() => ReadyChanged?.Invoke(this, EventArgs.Empty);

    public void Dispose() => _messenger.UnregisterAll(this);
}
