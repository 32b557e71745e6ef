namespace Mimebex.Excel.WorkbookEngine;

/// <summary>A sheet's print/page setup.</summary>
public interface IEnginePageSetup
{
    /// <summary>Reads a sheet's full print/page setup.</summary>
    EnginePageSetup GetPageSetup(string sheet);

    /// <summary>Applies one <c>EnginePageSetupChange</c> — each field's <see langword="null"/> leaves it alone.</summary>
    void SetPageSetup(string sheet, EnginePageSetupChange change);
}
