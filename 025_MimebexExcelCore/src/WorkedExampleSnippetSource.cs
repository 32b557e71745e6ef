using System;
using System.Collections.Generic;

namespace Mimebex.Excel.Core;

/// <summary>
/// Format-neutral snippet source for lambdas carrying worked examples. The demoed values come from
/// the first example that invokes the subject by name with one argument per declared parameter and
/// whose arguments all resolve to cell values.
/// </summary>
public sealed class WorkedExampleSnippetSource : ISnippetSource
{
    public string? Create(SnippetSubject subject)
    {
        if (string.IsNullOrWhiteSpace(subject?.Name)) return null;

        IReadOnlyList<string>? values = ResolveValues(subject);

        return values == null ? null : SnippetGridWriter.Write(subject, values);
    }

    private static IReadOnlyList<string>? ResolveValues(SnippetSubject subject)
    {
        int arity = subject.Parameters?.Count ?? 0;
        // Zero-parameter lambdas are declined here, so they fall through to the scaffold source.
        if (arity == 0) return null;

        foreach (SnippetExample example in subject.Examples ?? Array.Empty<SnippetExample>())
        {
            FormulaInvocationParts? invocation = FormulaInvocation.Parse(example?.Invocation);
            // Unparseable examples are skipped rather than failing the whole subject.
            if (invocation == null) continue;

            if (!string.Equals(invocation.Name, subject.Name, StringComparison.OrdinalIgnoreCase))
                continue;

            // An example with the wrong argument count is skipped. Passing it on would make
            // SnippetGridWriter.Write throw on the count mismatch.
            if (invocation.Arguments.Count != arity) continue;

            var values = new string[arity];
            bool resolved = true;
            for (int i = 0; i < arity; i++)
            {
                if (!FormulaInvocation.TryGetCellValue(invocation.Arguments[i], out string? value))
                {
                    resolved = false;
                    // One unresolvable argument discards the whole example. Partial values are
                    // never mixed across examples.
                    break;
                }

                values[i] = value!;
            }

            if (resolved) return values;
        }

        return null;
    }
}
