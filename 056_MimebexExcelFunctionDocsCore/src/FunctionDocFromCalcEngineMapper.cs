using Mimebex.Content.Core;
using Mimebex.Excel.Functions.Core;

namespace Mimebex.Excel.FunctionDocs.Core;

/// <summary>
/// Creates a minimal FunctionDoc from a CalcEngine FunctionMetadata.
/// Used as a fallback for UDF functions without .fndoc files.
/// </summary>
public sealed class FunctionDocFromCalcEngineMapper
{
    /// <summary>
    /// Builds a doc from engine metadata alone. Tags, references and theory are empty and
    /// SourceContent is "". Title and Slug are the raw function name.
    /// </summary>
    public FunctionDoc CreateFromMetadata(FunctionMetadata metadata)
    {
        string name = metadata.Name;
        string category = NormalizeCategory(metadata.Category, name);

        List<FunctionDocParameter> parameters = [.. metadata.Parameters.Select(p =>
            new FunctionDocParameter
            {
                Name = p.Name,
                Description = p.Description ?? "",
                Units = p.Unit,
                Type = p.Type,
                IsOptional = p.IsOptional
            })];

        string syntax = BuildSyntax(name, parameters);
        string description = metadata.Description ?? "";

        // Hub and cid depend on the normalized category, so this step must follow
        // NormalizeCategory.
        string hub = FunctionDocCid.ExtractHub(category);
        string cid = FunctionDocCid.Generate(name, hub);

        return new FunctionDoc
        {
            Id = name,
            Metadata = new FunctionDocMetadata
            {
                Function = name,
                Title = name,
                Category = category,
                Tags = [],
                Description = ExtractFirstSentence(description),
                Slug = name,
                Cid = cid,
                Hub = hub,
            },
            Description = description,
            Syntax = syntax,
            Parameters = parameters,
            Theory = null,
            References = [],
            SourceContent = "",
            Source = FunctionDocSource.UdfFallback
        };
    }

    /// <summary>
    /// A category already starting with "PO." is kept as written. "VelneBex.PVT" becomes
    /// "PO.PVT". Prefix checks ignore case, but the remaining text keeps its case.
    /// </summary>
    private static string NormalizeCategory(string? category, string functionName)
    {
        // Prefer CalcEngine category if present
        if (!string.IsNullOrEmpty(category))
        {
            // Normalize VelneBex.* → PO.*
            if (category.StartsWith("PO.", StringComparison.OrdinalIgnoreCase))
            {
                return category;
            }
            if (category.StartsWith("VelneBex.", StringComparison.OrdinalIgnoreCase))
            {
                return "PO." + category["VelneBex.".Length..];
            }
            return category;
        }

        // Fallback: derive category from function name prefix
        // e.g., PO.Units.Convert → PO.Units
        if (!string.IsNullOrEmpty(functionName))
        {
            // Without a category, the first two dotted segments of the name are used, so "A.B.C"
            // gives "A.B". A name without a dot gives "Uncategorized".
            string[] parts = functionName.Split('.');
            if (parts.Length >= 2)
            {
                return $"{parts[0]}.{parts[1]}";
            }
        }

        return "Uncategorized";
    }

    private static string BuildSyntax(string name, IReadOnlyList<FunctionDocParameter> parameters)
    {
        // Optional parameters are bracketed, e.g. "=F(X, [Y])", which is the form the parser reads
        // optional names back from.
        string paramList = string.Join(", ", parameters.Select(p =>
            p.IsOptional ? $"[{p.Name}]" : p.Name));
        return $"={name}({paramList})";
    }

    /// <summary>
    /// Cuts at the first period only if it lies at index 1 to 199, so a decimal point also ends the
    /// sentence. Otherwise longer text is cut to 200 characters plus "...", e.g. 250 characters
    /// with no period give 203.
    /// </summary>
    private static string ExtractFirstSentence(string text)
    {
        if (string.IsNullOrWhiteSpace(text)) return "";

        // Take everything up to the first period, or first 200 chars
        int periodIndex = text.IndexOf('.');
        if (periodIndex > 0 && periodIndex < 200)
        {
            return text[..( periodIndex + 1)];
        }

        if (text.Length <= 200)
        {
            return text;
        }

        return text[..200] + "...";
    }
}
