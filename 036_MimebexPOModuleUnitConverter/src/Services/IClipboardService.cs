namespace Mimebex.PO.Module.UnitConverter.Services;

/// <summary>
/// Abstraction for clipboard operations to enable testability.
/// </summary>
public interface IClipboardService
{
    /// <summary>
    /// Replaces the clipboard contents with the given text.
    /// </summary>
    void SetText(string text);
}
