/*
 * Path keys appended to the go/ redirect base to form product links.
 */
namespace Mimebex.PO.Addin.Common;

internal static class RedirectKeys
{
    public const string FunctionPrefix = "function/";
    public const string Buy = "buy";
    public const string Account = "account";
}
