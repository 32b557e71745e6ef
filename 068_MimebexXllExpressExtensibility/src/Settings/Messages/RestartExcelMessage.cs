namespace Mimebex.XllExpress.Extensibility.Settings.Messages;

/// <summary>
/// Represents a message signalling that Excel should
/// be restarted.
/// </summary>
public class RestartExcelMessage
{
}
