/*
 * Immutable pairing of a token string with the text that replaces it in a template.
 */
namespace Mimebex.PO.FileGeneration
{
    public class TokenValuePair
    {
        public string Token { get; private set; }
        public string Value { get; private set; }

        public TokenValuePair(string token, string value)
        {
            Token = token;
            Value = value;
        }
    }
}
