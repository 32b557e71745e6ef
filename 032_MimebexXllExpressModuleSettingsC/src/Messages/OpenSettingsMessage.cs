using System;

namespace Mimebex.XllExpress.Module.Settings.Contracts.Messages;

/// <summary>
/// Host -> Settings module: opens (or activates) the Settings window, optionally pre-selecting a
/// specific panel by its concrete Type rather than the last tab the user visited.
/// </summary>
public sealed record OpenSettingsMessage(Type? PreselectPanelType = null);
