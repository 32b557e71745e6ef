/*
 * Icon choices for a dialog message; None shows no icon.
 */
namespace Mimebex.XllExpress.Extensibility.Dialogs;

public enum MessageIcon
{
    None,
    Information,
    Warning,
    Error,
    Question,
    Success,
}
