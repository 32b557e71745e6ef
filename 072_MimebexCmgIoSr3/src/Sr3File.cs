using System.Linq;

namespace Mimebex.Cmg.Io.Sr3;

/// <summary>
/// An SR3 results file, fully read: identity, the shared master time table, the
/// run-wide component/tracer name tables, and one block per populated category.
/// </summary>
/// <param name="filePath">The file this was read from.</param>
/// <param name="info">File identity and provenance.</param>
/// <param name="masterTimeTable">Every output time step.</param>
/// <param name="components">Component names, in component index order.</param>
/// <param name="tracers">Tracer names, in tracer index order.</param>
/// <param name="categories">One block per populated category.</param>
public sealed class Sr3File(
	string filePath,
	Mimebex.Cmg.Io.Sr3.Sr3FileInfo info,
	System.Collections.Generic.IReadOnlyList<Mimebex.Cmg.Io.Sr3.Sr3TimeStep> masterTimeTable,
	System.Collections.Generic.IReadOnlyList<string> components,
	System.Collections.Generic.IReadOnlyList<string> tracers,
	System.Collections.Generic.IReadOnlyList<Mimebex.Cmg.Io.Sr3.Sr3CategorySeries> categories)
{
		/// <summary>The file this was read from.</summary>
		public string FilePath { get; } = filePath;
		/// <summary>File identity and provenance.</summary>
		public Mimebex.Cmg.Io.Sr3.Sr3FileInfo Info { get; } = info;
		/// <summary>Every output time step.</summary>
		public System.Collections.Generic.IReadOnlyList<Mimebex.Cmg.Io.Sr3.Sr3TimeStep> MasterTimeTable { get; } = masterTimeTable;
		/// <summary>Component names, in component index order.</summary>
		public System.Collections.Generic.IReadOnlyList<string> Components { get; } = components;
		/// <summary>Tracer names, in tracer index order.</summary>
		public System.Collections.Generic.IReadOnlyList<string> Tracers { get; } = tracers;
		/// <summary>One block per populated category.</summary>
		public System.Collections.Generic.IReadOnlyList<Mimebex.Cmg.Io.Sr3.Sr3CategorySeries> Categories { get; } = categories;

		/// <summary>
		/// Every time-varying variable across every category.
		/// </summary>
		public System.Collections.Generic.IEnumerable<Mimebex.Cmg.Io.Sr3.Sr3TimeSeries> AllSeries => Categories.SelectMany((Mimebex.Cmg.Io.Sr3.Sr3CategorySeries c) => c.Series);

		/// <summary>The block for one category, or <c>null</c> if the file doesn't contain it.</summary>
		public Mimebex.Cmg.Io.Sr3.Sr3CategorySeries? Category(Mimebex.Cmg.Io.Sr3.Sr3Category category)
		{
			// Returns the first block whose category matches, so if two blocks share a category
			// the later one is never reached. The search is linear on every call, and the result
			// is null when no block matches. Callers that look up many categories in a loop pay
			// for a scan each time, so they may want to cache the returned block.
			return Categories.FirstOrDefault((Mimebex.Cmg.Io.Sr3.Sr3CategorySeries c) => c.Category == category);
		}
}
