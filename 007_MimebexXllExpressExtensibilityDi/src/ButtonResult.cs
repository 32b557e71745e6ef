/*
 * The button a dialog was closed with; None means no button applies.
 */
namespace Mimebex.XllExpress.Extensibility.Dialogs;

public enum ButtonResult
{
    None,
    OK,
    Cancel,
    Abort,
    Retry,
    Ignore,
    Yes,
    No
}
