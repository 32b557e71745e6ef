/*
 * Validates and holds one generation job: a set of token/value pairs, an existing template file
 * and a bare result file name. Each property setter throws ArgumentException on bad input, so a
 * constructed instance has passed every check, and ResultFilePath places the result in the
 * template's directory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.IO;

namespace Mimebex.PO.FileGeneration
{
    public class FileGeneratorInput
    {
        private string _templateFilePath;
        private string _resultFileName;
        private IEnumerable<TokenValuePair> _tokenValuePairs;

        public IEnumerable<TokenValuePair> TokenValuePairs
        {
            get
            {
                return _tokenValuePairs;
            }
            private set
            {
                // Tokens are compared by exact, case-sensitive string equality.
                if (value.Select(t => t.Token).Distinct().Count() != value.Count())
                {
                    throw new ArgumentException("Tokens should be unique");
                }

                // Rejects any token that is a substring of another, e.g. "NAME" within
                // "FIRST_NAME": replacing "NAME" first would corrupt every "FIRST_NAME"
                // occurrence.
                foreach (var token in value)
                {
                    foreach (var anotherToken in value)
                    {
                        if (anotherToken.Token.Contains(token.Token) && 
                            anotherToken.Token != token.Token)
                        {
                            throw new ArgumentException("Token should not be part of another token");
                        }
                    }
                }

                _tokenValuePairs = value;
            }
        }

        public string TemplateFilePath
        {
            get
            {
                return _templateFilePath;
            }
            private set
            {
                if (!File.Exists(value))
                {
                    throw new ArgumentException("Template file does not exist");
                }

                _templateFilePath = value;
            }
        }

        private string ResultFileName
        {
            get
            {
                return _resultFileName;
            }
            set
            {
                // This is a substring test: the name is rejected if any entry of
                // ReservedFileNameTool.ReservedNames appears anywhere in it.
                if (ReservedFileNameTool.ReservedNames.Any(name => value.Contains(name)))
                {
                    throw new ArgumentException("Result file name must not contain reserved names");
                }

                // Invalid file-name characters include '/', so a value containing directories is
                // rejected and only a bare name is accepted.
                if (Path.GetInvalidFileNameChars().Any(c => value.Contains(c.ToString(CultureInfo.InvariantCulture))))
                {
                    throw new ArgumentException("Invalid file name character");
                }

                if (value == Path.GetFileName(TemplateFilePath))
                {
                    throw new ArgumentException("Result file name must not be equal Template file name");
                }

                _resultFileName = value;
            }
        }

        public string ResultFilePath
        {
            get
            {
                return Path.Combine(Path.GetDirectoryName(TemplateFilePath), ResultFileName);
            }
        }

        public FileGeneratorInput(IEnumerable<TokenValuePair> tokens, string templateFilePath, string resultFilePath)
        {
            // TemplateFilePath must be set before ResultFileName, because that setter compares
            // against the template's file name.
            TokenValuePairs = tokens;
            TemplateFilePath = templateFilePath;
            // Despite the parameter name, this takes a bare file name; the directory comes from
            // the template path.
            ResultFileName = resultFilePath;
        }
    }
}
