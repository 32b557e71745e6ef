namespace Mimebex.XllExpress.Extensibility.Builders;

using System;
using System.Windows;

/// <summary>
/// Describes the registration of an Actipro-hosted tool window pane.
/// </summary>
public sealed record DockingPaneRegistration(
	string PaneId,
	string Title,
	Func<FrameworkElement> ViewFactory,
	Func<IServiceProvider, object>? ViewModelFactory,
	TaskPanePosition Position,
	int Width,
	ToolDockSide DockSide,
	Type[]? AssemblyHints);
