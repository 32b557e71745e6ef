/*
 * One row of a preview tree: an output file with its token values and optional token names, shown
 * both as fixed columns and as name-value pairs, plus child rows and observable expand and select
 * flags that a tree adapter binds to.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Mimebex.PO.Module.CaseGenerator.Models;

public partial class PreviewRowModel : ObservableObject
{
    public PreviewRowModel(
        string outputFile,
        List<string> tokenValues,
        string[]? tokenNames = null)
    {
        OutputFile  = outputFile;
        _values     = tokenValues;
        // Null names become an empty array, so TokenPairs is then empty.
        _tokenNames = tokenNames ?? [];
    }

    public string OutputFile { get; }

    public IReadOnlyList<(string TokenName, string Value)> TokenPairs
    {
        get
        {
            var result = new List<(string, string)>();
            // Pairs stop at the shorter list: three names and two values give two pairs.
            for (var j = 0; j < _tokenNames.Length && j < _values.Count; j++)
                result.Add((_tokenNames[j], _values[j]));
            return result;
        }
    }

    /// <summary>
    /// Missing values show as empty text, and values past index 9 get no column.
    /// </summary>
    public string Col0 => _values.Count > 0 ? _values[0] : "";
    public string Col1 => _values.Count > 1 ? _values[1] : "";
    public string Col2 => _values.Count > 2 ? _values[2] : "";
    public string Col3 => _values.Count > 3 ? _values[3] : "";
    public string Col4 => _values.Count > 4 ? _values[4] : "";
    public string Col5 => _values.Count > 5 ? _values[5] : "";
    public string Col6 => _values.Count > 6 ? _values[6] : "";
    public string Col7 => _values.Count > 7 ? _values[7] : "";
    public string Col8 => _values.Count > 8 ? _values[8] : "";
    public string Col9 => _values.Count > 9 ? _values[9] : "";

    public ObservableCollection<PreviewRowModel> Children { get; } = [];

    private readonly List<string> _values;
    private readonly string[]     _tokenNames;

    [ObservableProperty]
    private bool _isExpanded;

    [ObservableProperty]
    private bool _isSelected;
}
