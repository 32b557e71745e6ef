/*
 * Settings for placing the lambda tool in the host UI: a ribbon button in a target group, a side
 * pane and a tool entry, plus two feature switches.
 */
namespace Mimebex.XllExpress.Module.Lambdas.Contracts;

public interface ILambdaConfiguration
{
    string TargetGroupId { get; }

    string ButtonReferenceId { get; }
    string ButtonImageMso { get; }

    string TargetPaneId { get; }
    string PaneTitle { get; }
    int PaneDefaultWidth { get; }

    string ToolTitle { get; }
    int ToolOrder { get; }
    string ToolImageMso { get; }

    /// <summary>
    /// These are default members, so an implementation that omits them reports both features as
    /// enabled; LambdaConfiguration redeclares them so either can be switched off.
    /// </summary>
    bool EnableSearch => true;
    bool EnableInsertIntoSheet => true;
}

public sealed class LambdaConfiguration : ILambdaConfiguration
{
    /// <summary>
    /// Together with TargetPaneId, this is the only value an initializer must set; the rest have
    /// defaults.
    /// </summary>
    public required string TargetGroupId { get; init; }
    public string ButtonReferenceId { get; init; } = null!;
    public string ButtonImageMso { get; init; } = "PivotDiagramChangeDataSource";

    public required string TargetPaneId { get; init; }
    public string PaneTitle { get; init; } = "Library";
    public int PaneDefaultWidth { get; init; } = 600;

    public string ToolTitle { get; init; } = "Lambdas";
    public int ToolOrder { get; init; } = 1;
    public string ToolImageMso { get; init; } = "PivotDiagramChangeDataSource";

    public bool EnableSearch { get; init; } = true;
    public bool EnableInsertIntoSheet { get; init; } = true;
}
