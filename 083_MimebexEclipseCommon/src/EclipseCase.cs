using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Mimebex.Eclipse.Common;

/// <summary>
/// The files of one ECLIPSE run that belong together, found from any one of them: the same
/// directory and base name, with each file's <see cref="EclipseCaseRole"/>.
/// </summary>
public sealed class EclipseCase
{
    private EclipseCase(EclipseCaseFamily family, string basePath, IReadOnlyList<EclipseCaseMember> members)
    {
        Family = family;
        BasePath = basePath;
        Members = members;
    }

    public EclipseCaseFamily Family { get; }

    /// <summary>Directory and base name, without extension.</summary>
    public string BasePath { get; }

    public IReadOnlyList<EclipseCaseMember> Members { get; }

    /// <summary>The first file in <paramref name="role"/>, or null.</summary>
    public FileInfo? File(EclipseCaseRole role) => Members.FirstOrDefault(m => m.Role == role)?.File;

    /// <summary>Every file in <paramref name="role"/>, ordered by name.</summary>
    public IEnumerable<FileInfo> Files(EclipseCaseRole role) => Members.Where(m => m.Role == role).Select(m => m.File);

    /// <summary>
    /// The summary family of the run <paramref name="path"/> belongs to (any case file: deck,
    /// spec or results): its spec (SMSPEC, or FSMSPEC) and the results of the same kind, the
    /// unified UNSMRY/FUNSMRY or else the per-step .Snnnn/.Annnn files. A formatted input file
    /// prefers the formatted family; the other kind is taken when the preferred spec is absent.
    /// Null when neither a spec nor results exist.
    /// </summary>
    public static EclipseCase? ResolveSummary(string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            return null;
        }

        var full = Path.GetFullPath(path);
        var directory = Path.GetDirectoryName(full);
        if (directory == null || !Directory.Exists(directory))
        {
            return null;
        }

        var baseName = Path.GetFileNameWithoutExtension(full);
        // Extensions are compared ignoring case, so CASE.smspec and CASE.SMSPEC both count.
        var siblings = Directory.EnumerateFiles(directory, baseName + ".*")
            .Where(f => string.Equals(Path.GetFileNameWithoutExtension(f), baseName, System.StringComparison.OrdinalIgnoreCase))
            .OrderBy(f => f, System.StringComparer.Ordinal)
            .ToList();

        var extension = Path.GetExtension(full);
        var formatted = Is(extension, EclipseFiles.Fsmspec) || Is(extension, EclipseFiles.Funsmry) || FormattedStep.IsMatch(extension);

        var spec = Find(siblings, formatted ? EclipseFiles.Fsmspec : EclipseFiles.Smspec);
        if (spec == null)
        {
            spec = Find(siblings, formatted ? EclipseFiles.Smspec : EclipseFiles.Fsmspec);
            formatted = spec != null ? !formatted : formatted;
        }

        // Unified results win over per-step files of the same kind.
        var unified = Find(siblings, formatted ? EclipseFiles.Funsmry : EclipseFiles.Unsmry);
        var results = unified != null
            ? [unified]
            : siblings.Where(f => (formatted ? FormattedStep : UnformattedStep).IsMatch(Path.GetExtension(f))).ToList();

        var members = new List<EclipseCaseMember>();
        if (spec != null)
        {
            members.Add(new EclipseCaseMember(EclipseCaseRole.SummarySpec, new FileInfo(spec)));
        }

        members.AddRange(results.Select(r => new EclipseCaseMember(EclipseCaseRole.SummaryResults, new FileInfo(r))));
        return members.Count == 0
            ? null
            : new EclipseCase(EclipseCaseFamily.Summary, Path.Combine(directory, baseName), members);
    }

    private static bool Is(string extension, string expected) =>
        string.Equals(extension, expected, System.StringComparison.OrdinalIgnoreCase);

    private static string? Find(IEnumerable<string> files, string extension) =>
        files.FirstOrDefault(f => Is(Path.GetExtension(f), extension));

    /// <summary>Per-step summary results: .S0001 unformatted, .A0001 formatted.</summary>
    private static readonly Regex UnformattedStep = new(@"^\.S[0-9]{4}$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    private static readonly Regex FormattedStep = new(@"^\.A[0-9]{4}$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
}
