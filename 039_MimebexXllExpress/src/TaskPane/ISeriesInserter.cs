using Mimebex.XllExpress.Actipro;

namespace Mimebex.XllExpress.TaskPane;

/// <summary>
/// Inserts a single plot series onto the host Excel active sheet.
/// </summary>
public interface ISeriesInserter
{
    /// <summary>Adds <paramref name="series"/> to the active sheet.</summary>
    void Insert(PlotSeries series);
}
