namespace Mimebex.Excel.Core;

/// <summary>Outcome of installing one lambda pack into the open workbook.</summary>
public sealed record LambdaInstallResult(bool Installed)
{
    /// <summary>A successful install (no refusal reason).</summary>
    public static LambdaInstallResult Done { get; } = new LambdaInstallResult(true);

    /// <summary>A failed install with no specific reason recorded (e.g. an unknown id).</summary>
    public static LambdaInstallResult Failed { get; } = new LambdaInstallResult(false);

    /// <summary>The reason the install was refused, in the user's display language; empty when it installed.</summary>
    public string Refusal { get; init; } = string.Empty;

    /// <summary>Builds a refusal result that carries the localized reason back to the UI.</summary>
    public static LambdaInstallResult Refused(string refusal) => new(false) { Refusal = refusal };
}

/// <summary>
/// Installs a pack's lambdas into the open workbook as name definitions. Keyed by the
/// pack's machine id (never the localized name).
/// </summary>
public interface ILambdaPackInstaller
{
    /// <summary>Resolves and installs the pack with the given id into the workbook.</summary>
    Task<LambdaInstallResult> InstallByIdAsync(string id, CancellationToken cancellationToken = default);

    /// <summary>The lambda names the pack defines, for the confirmation prompt. Empty on failure.</summary>
    Task<IReadOnlyList<NamedRange>> ListLambdaNamesAsync(string id, CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<NamedRange>>(Array.Empty<NamedRange>());
}
