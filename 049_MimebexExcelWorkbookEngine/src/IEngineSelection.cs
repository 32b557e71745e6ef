namespace Mimebex.Excel.WorkbookEngine;

/// <summary>The current selection.</summary>
public interface IEngineSelection
{
    /// <summary>The selection right now.</summary>
    EngineSelection GetSelection();
}
