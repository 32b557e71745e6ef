/*
 * Empty marker type with no data; only its type carries meaning.
 */
namespace Mimebex.XllExpress.Extensibility.Messages;

public sealed class AddinLoadedMessage
{
}
