namespace Mimebex.XllExpress.Extensibility.Builders;

using Mimebex.XllExpress.Extensibility.Hosting;
using Mimebex.XllExpress.Extensibility.Ribbon;
using System;
using System.Collections.Generic;
using System.Windows;

/// <summary>
/// Represents a tool window and metadata captured during registration.
/// </summary>
public sealed record DockingToolDescriptor(
	string PaneId,
	string ToolId,
	string Title,
	Func<FrameworkElement> ViewFactory,
	Func<IServiceProvider, object>? ViewModelFactory,
	ToolDockSide DockSide,
	Size? DockSize,
	string? ImageMso = null,
	int Order = 0,
	System.Windows.Media.ImageSource? Icon = null,
	string? Description = null,
	IReadOnlyList<PaneToolBarItem>? ToolBar = null);
