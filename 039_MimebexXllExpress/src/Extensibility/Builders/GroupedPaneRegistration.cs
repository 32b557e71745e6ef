namespace Mimebex.XllExpress.Extensibility.Builders;

using System;

/// <summary>
/// Describes the registration of a grouped task pane.
/// </summary>
public sealed record GroupedPaneRegistration(
	string PaneId,
	string Title,
	TaskPanePosition Position,
	int Width,
	Type[]? AssemblyHints);
