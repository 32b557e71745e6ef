using System;
using System.Collections.Generic;
using System.Windows;
using Mimebex.XllExpress.Extensibility.Ribbon;

namespace Mimebex.XllExpress.Extensibility.Builders;

/// <summary>
/// Registration record for a task pane.
/// </summary>
public sealed record TaskPaneRegistration(
    Type HostType,
    string Id,
    string Title,
    Func<IServiceProvider, object> ViewModelFactory,
    TaskPanePosition Position,
    int Width);

/// <summary>
/// Registration record for a "Single View" pane.
/// ViewFactory creates the view; AssemblyHints and an optional ToolBar accompany it.
/// </summary>
public sealed record SingleViewPaneRegistration(
    string PaneId,
    string Title,
    System.Func<FrameworkElement> ViewFactory,
    Func<IServiceProvider, object> ViewModelFactory,
    TaskPanePosition Position,
    int Width,
    Type[] AssemblyHints,
    IReadOnlyList<PaneToolBarItem>? ToolBar = null);

/// <summary>
/// Registration record for a "Multiple Views" pane.
/// </summary>
public sealed record MultiViewPaneRegistration(
    string PaneId,
    string Title,
    TaskPanePosition Position,
    int Width,
    List<ChildViewDescriptor> Children);
