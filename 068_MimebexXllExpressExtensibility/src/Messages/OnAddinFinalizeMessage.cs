/*
 * Non-sealed empty class without members; receivers react to the type itself.
 */
namespace Mimebex.XllExpress.Extensibility.Messages;

public class OnAddinFinalizeMessage
{
}
