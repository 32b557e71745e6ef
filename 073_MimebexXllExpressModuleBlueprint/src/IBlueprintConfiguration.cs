/*
 * An interface lists the blueprint module's settings (target group and pane ids, pane title and
 * width, tool title, order and images), and a sealed init-only class implements it with defaults
 * for every setting except the two required ids.
 */
namespace Mimebex.XllExpress.Module.Blueprints.Contracts;

public interface IBlueprintConfiguration {
    string TargetGroupId { get; }
    string? ButtonReferenceId { get; }
    string ButtonImageMso { get; }
    string TargetPaneId { get; }
    string PaneTitle { get; }
    int PaneDefaultWidth { get; }
    string ToolTitle { get; }
    int ToolOrder { get; }
    string ToolImageMso { get; }
    /// <summary>
    /// A default interface member, so an implementation that does not declare EnableSearch reports
    /// true.
    /// </summary>
    bool EnableSearch => true;
}

public sealed class BlueprintConfiguration : IBlueprintConfiguration {
    public required string TargetGroupId { get; init; }
    /// <summary>
    /// It has no default, so it stays null unless an initializer sets it.
    /// </summary>
    public string? ButtonReferenceId { get; init; }
    public string ButtonImageMso { get; init; } = "CacheListData";
    public required string TargetPaneId { get; init; }
    public string PaneTitle { get; init; } = "Library";
    public int PaneDefaultWidth { get; init; } = 600;
    public string ToolTitle { get; init; } = "Blueprints";
    public int ToolOrder { get; init; } = 2;
    public string ToolImageMso { get; init; } = "CacheListData";
    /// <summary>
    /// This declaration implements the interface member, so an initializer can set search to false.
    /// </summary>
    public bool EnableSearch { get; init; } = true;
}
