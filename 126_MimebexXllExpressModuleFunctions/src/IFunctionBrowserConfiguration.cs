namespace Mimebex.XllExpress.Module.Functions.Contracts;

/// <summary>
/// Holds UI configuration for the Function Browser that the Functions module
/// needs but must not own directly. The concrete type is created by
/// <c>ComModule.Functions</c> and set on <c>FunctionOrchestrator</c>.
/// </summary>
public interface IFunctionBrowserConfiguration {
    string TargetGroupId { get; }
    string? ButtonReferenceId { get; }
    string? ButtonImageMso { get; }
    string TargetPaneId { get; }
    string? PaneTitle { get; }
    int PaneDefaultWidth { get; }
    string? ToolTitle { get; }
    int ToolOrder { get; }
    string? ToolImageMso { get; }
    /// <summary>
    /// An implementation without its own EnableSearch reports true through this default.
    /// </summary>
    bool EnableSearch => true;
}

/// <summary>
/// Concrete implementation of <see cref="IFunctionBrowserConfiguration"/>.
/// </summary>
public sealed class FunctionBrowserConfiguration : IFunctionBrowserConfiguration {
    /// <summary>
    /// Required: every initializer must set both target ids, since they have no default.
    /// </summary>
    public required string TargetGroupId { get; init; }
    public string? ButtonReferenceId { get; init; }
    public string? ButtonImageMso { get; init; } = "PivotChartOlapTools";
    public required string TargetPaneId { get; init; }
    public string? PaneTitle { get; init; } = "Library";
    public int PaneDefaultWidth { get; init; } = 600;
    public string? ToolTitle { get; init; } = "Functions";
    public int ToolOrder { get; init; }
    public string? ToolImageMso { get; init; } = "PivotChartOlapTools";
    /// <summary>
    /// Implicitly implements the interface member and replaces its default, so an init value of
    /// false is seen through the interface.
    /// </summary>
    public bool EnableSearch { get; init; } = true;
}
