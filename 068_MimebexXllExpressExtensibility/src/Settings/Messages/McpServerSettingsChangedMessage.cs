namespace Mimebex.XllExpress.Extensibility.Settings.Messages;

/// <summary>
/// Notifies the MCP Add-in that the server settings may have changed and
/// the server should be restarted.
/// </summary>
public sealed class McpServerSettingsChangedMessage
{
}
