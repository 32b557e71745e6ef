/*
 * Fills text templates by plain string substitution: GenerateResultFile reads the template named
 * by a FileGeneratorInput, swaps every token for its value and writes the result beside it, and
 * GenerateResultFiles first checks a batch for emptiness and clashing result paths before
 * processing the inputs in order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
    
namespace Mimebex.PO.FileGeneration
{
    public static class FileGenerator
    {
        public static void GenerateResultFile(FileGeneratorInput input)
        {
            var text = File.ReadAllText(input.TemplateFilePath);

            foreach (var pair in input.TokenValuePairs)
            {
                // Replacements chain, so a value that itself contains a later token is substituted
                // again.
                text = text.Replace(pair.Token, pair.Value);
            }

            File.WriteAllText(input.ResultFilePath, text);
        }

        public static void GenerateResultFiles(IEnumerable<FileGeneratorInput> inputs)
        {
            if (!inputs.Any())
            {
                throw new ArgumentException("Inputs are in empty");
            }

            var fileNames = inputs.Select(input => input.ResultFilePath).ToList();

            if (fileNames.Count() != fileNames.Distinct().Count())
            {
                throw new ArgumentException("Generated file names must be unique");
            }

            foreach (var input in inputs)
            {
                GenerateResultFile(input);
            }
        }
    }
}
