/*
 * Turns an `ExcelUDF`'s registration data into a `FunctionDoc` tagged with the `UdfFallback`
 * source. The category comes from a non-empty override, or else from the UDF's own category or its
 * dotted function name. The syntax string is built from the mapped parameter names, and the
 * metadata description is cut down to the first sentence or to 200 characters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimebex.Excel.FunctionDocs.Core;
using Mimebex.Excel.Functions.Core;

namespace Mimebex.Excel.FunctionDocs.XllExpress;

public sealed class FunctionDocFromUdfMapper
{
    public FunctionDoc CreateFromUdf(ExcelUDF udf)
    {
        return CreateFromUdf(udf, null);
    }

    public FunctionDoc CreateFromUdf(ExcelUDF udf, string? overrideCategory)
    {
        string name = udf.FunctionName;
        // An empty override counts as absent, so passing "" behaves like passing null and falls
        // through to `ExtractCategory`.
        string category = !string.IsNullOrEmpty(overrideCategory)
            ? overrideCategory
            : ExtractCategory(udf.CategoryName, name);

        // Every parameter is marked required, and a null name becomes "param", so several unnamed
        // parameters give repeated names in the syntax string.
        List<FunctionDocParameter> parameters = udf.ExcelUdfParameters
            .Select(p => new FunctionDocParameter
            {
                Name = p.ParameterName ?? "param",
                Description = p.Description ?? "",
                IsOptional = false
            })
            .ToList();

        string syntax = BuildSyntax(name, parameters);
        string description = udf.Description ?? "";
        // The hub is derived from the final category, and the cid combines the function name with
        // that hub, so an override category changes both.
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
                Hub = hub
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

    private static string ExtractCategory(string fullCategory, string functionName)
    {
        // "VelneBex.Curves" → "PO.Curves"
        if (!string.IsNullOrEmpty(fullCategory))
        {
            // The prefix match ignores case, so "velnebex.Curves" also becomes "PO.Curves". The
            // rest of the text keeps its original casing.
            if (fullCategory.StartsWith("VelneBex.", StringComparison.OrdinalIgnoreCase))
            {
                return "PO." + fullCategory["VelneBex.".Length..];
            }

            return fullCategory;
        }

        // Fall back to function name prefix: "PO.Curves.Create" → "PO.Curves"
        if (!string.IsNullOrEmpty(functionName))
        {
            // Only the first two segments are kept. A name with no dot yields one part and ends at
            // "Uncategorized".
            string[] parts = functionName.Split('.');
            if (parts.Length >= 2)
            {
                return parts[0] + "." + parts[1];
            }
        }

        return "Uncategorized";
    }

    private static string BuildSyntax(string name, IReadOnlyList<FunctionDocParameter> parameters)
    {
        string paramNames = string.Join(", ", parameters.Select(p => p.Name));
        // For example, a function named "PO.Curves.Create" with parameters "name" and "tenor"
        // yields "=PO.Curves.Create(name, tenor)".
        return $"={name}({paramNames})";
    }

    private static string ExtractFirstSentence(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return "";
        }

        // For "Builds a curve. Uses rates.", the first dot is at index 14, so the result is the
        // first 15 characters. A dot at index 0 or at 200 or later is ignored. The whole text is
        // then kept if it is at most 200 characters long, otherwise its first 200 characters plus
        // "...".
        int index = text.IndexOf('.');
        if (index > 0 && index < 200)
        {
            return text[..(index + 1)];
        }

        return text.Length <= 200 ? text : text[..200] + "...";
    }
}
