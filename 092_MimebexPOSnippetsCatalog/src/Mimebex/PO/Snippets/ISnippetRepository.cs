/*
 * Declares lookups of snippet documents by id or function, and a full listing.
 */
using System.Collections.Generic;

namespace Mimebex.PO.Snippets
{
	public interface ISnippetRepository
	{
		SnippetDocument GetSnippetById(string id);
		SnippetDocument GetSnippetByFunction(string function);
		IReadOnlyList<SnippetDocument> GetAll();
	}
}
