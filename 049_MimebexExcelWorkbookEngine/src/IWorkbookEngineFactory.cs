namespace Mimebex.Excel.WorkbookEngine;

/// <summary>The entry point — hands out the engine to work an open workbook through.</summary>
public interface IWorkbookEngineFactory
{
    /// <summary>Works the host's active workbook.</summary>
    IWorkbookEngine OpenActive();

    /// <summary>The names of the workbooks the host has open.</summary>
    IReadOnlyList<string> GetWorkbookNames() => [OpenActive().Name];

    /// <summary>Works the workbook named, so a caller holding several can address them all; throws when there is no such one.</summary>
    IWorkbookEngine Open(string name)
    {
        // By default only the active workbook is reachable, so any other name throws.
        IWorkbookEngine engine = OpenActive();
        // Case is ignored, so "book1" finds "Book1".
        if (!string.Equals(engine.Name, name, StringComparison.OrdinalIgnoreCase))
        {
            throw new EngineTargetNotFoundException($"There is no open workbook '{name}'. Open: {engine.Name}.");
        }
        return engine;
    }
}
