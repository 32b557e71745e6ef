using System.Windows;

namespace Mimebex.PO.Module.UnitConverter.Services;

/// <summary>
/// WPF clipboard implementation using the System.Windows.Clipboard class.
/// </summary>
public class WpfClipboardService : IClipboardService
{
    public void SetText(string text)
    {
        // Clipboard.SetText throws on null text and needs an STA thread.
        Clipboard.SetText(text);
    }
}
