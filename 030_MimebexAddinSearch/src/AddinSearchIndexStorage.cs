namespace Mimebex.AddinSearch;

/// <summary>
/// Where <see cref="AddinSearchService"/> keeps its persisted indexes: one folder per index name
/// under <see cref="Directory"/>, each with a build marker file beside it that holds the
/// document count of the finished build.
/// </summary>
public sealed class AddinSearchIndexStorage
{
    public AddinSearchIndexStorage(string directory)
    {
        Directory = directory;
    }

    /// <summary>The folder that holds every index folder and marker.</summary>
    public string Directory { get; }

    /// <summary>The index folder for an index name ("function", "blueprint", ...).</summary>
    public string FolderFor(string name) => Path.Combine(Directory, name);

    /// <summary>
    /// The build marker of an index folder. It sits beside the folder, not in it, so clearing the
    /// folder for a rebuild leaves it alone.
    /// </summary>
    public static string MarkerFor(string folder) => folder + ".built";
}
