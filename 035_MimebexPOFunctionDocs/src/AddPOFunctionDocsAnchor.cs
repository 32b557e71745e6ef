namespace Mimebex.PO.FunctionDocs;

/// <summary>
/// Marks this assembly for <see cref="ServiceCollectionExtensions.AddPOFunctionDocs"/>: the embedded
/// function docs are read from the assembly that holds this type.
/// </summary>
internal static class AddPOFunctionDocsAnchor
{
}
