namespace Mimebex.Excel.Core;

/// <summary>A LAMBDA to install as a defined name: its name, its formula and the name's comment.</summary>
public sealed record LambdaDefinition
{
    public string Name { get; init; } = "";

    /// <summary>The formula the name refers to, e.g. <c>=LAMBDA(x, x + 1)</c>.</summary>
    public string Formula { get; init; } = "";

    /// <summary>Written as the defined name's comment.</summary>
    public string Description { get; init; } = "";
}

/// <summary>Where a LAMBDA's defined name lives.</summary>
public enum LambdaScope
{
    /// <summary>Visible in every sheet of the workbook.</summary>
    Workbook,

    /// <summary>Local to the active sheet.</summary>
    Sheet,
}

/// <summary>A defined name found in the workbook, with the scope it lives in.</summary>
public sealed record InstalledLambda
{
    public string Name { get; init; } = "";

    public string Formula { get; init; } = "";

    public string? Comment { get; init; }

    /// <summary>"Workbook", or the name of the sheet the name is local to.</summary>
    public string Scope { get; init; } = "Workbook";

    /// <summary>Whether the name refers to a LAMBDA, by the same rule as <see cref="NamedRange.IsLambda"/>.</summary>
    public bool IsLambda => new NamedRange { RefersTo = Formula }.IsLambda;
}

/// <summary>Reads, installs and removes the LAMBDA defined names of the running workbook.</summary>
public interface ILambdaInstaller
{
    /// <summary>The defined names that are LAMBDAs, of every scope; empty when they cannot be read.</summary>
    Task<IReadOnlyList<InstalledLambda>> GetInstalledLambdasAsync();

    /// <summary>The active worksheet's name.</summary>
    Task<string> GetActiveSheetNameAsync();

    /// <summary>Installs <paramref name="lambda"/> at once, on the calling thread; true when it was written.</summary>
    bool Install(LambdaDefinition lambda, LambdaScope scope);

    /// <summary>Installs <paramref name="lambda"/> on Excel's thread; true when it was written.</summary>
    Task<bool> InstallAsync(LambdaDefinition lambda, LambdaScope scope);

    /// <summary>Removes the defined name <paramref name="name"/>; true when one was removed.</summary>
    Task<bool> RemoveAsync(string name);

    /// <summary>Whether a LAMBDA named <paramref name="name"/> (any case) is installed.</summary>
    Task<bool> IsInstalledAsync(string name);
}
