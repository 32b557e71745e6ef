/*
 * Non-sealed empty class with no members; only its type distinguishes it.
 */
namespace Mimebex.XllExpress.Extensibility.Messages;

public class LicenseChangedMessage
{
}
