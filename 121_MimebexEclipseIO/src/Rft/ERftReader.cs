using Mimebex.Eclipse.IO;

namespace Mimebex.Eclipse.IO.Rft;

/// <summary>
/// Reads Eclipse RFT files.
/// RFT files contain repeated blocks of TIME/WELLETC/measurement arrays,
/// each representing a formation tester survey at a point in time.
/// </summary>
public sealed class ERftReader: IDisposable
{
   private readonly EclipseFileReader _reader;
   private readonly List<RftRecord>   _records;

   /// <summary>Creates an ERftReader from an existing file path.</summary>
   public ERftReader(string filePath)
   {
      _reader = new EclipseFileReader(filePath);
      // The index needs the open reader, so it is built after it. An out-of-range record index in
      // the getters throws ArgumentOutOfRangeException from the list.
      _records = BuildRecordIndex();
   }

   #region Public properties and methods

   /// <summary>Number of RFT measurement records in the file.</summary>
   public int RecordCount => _records.Count;

   /// <summary>List of distinct well names across all records.</summary>
   public IReadOnlyList<string> WellNames =>
      _records.Select(r => r.WellName).Distinct().ToList();

   /// <summary>Gets the well name for a record by index (0..RecordCount-1).</summary>
   public string GetWellName(int recordIndex) => _records[recordIndex].WellName;

   /// <summary>Gets the TIME value for a record by index (0..RecordCount-1).</summary>
   public float GetTime(int recordIndex)
   {
      var record = _records[recordIndex];
      var time   = FindAndReadRealArray("TIME", record);
      // An empty TIME array yields 0 instead of throwing.
      return time.Length > 0 ? time[0] : 0f;
   }

   /// <summary>Gets all record indices for a given well name.</summary>
   public IReadOnlyList<int> GetRecordIndices(string wellName)
   {
      // Matching is exact and case-sensitive against the trimmed WELLETC name. An unknown well
      // gives an empty list, and indices come in file order.
      var result = new List<int>();
      for (var i = 0; i < _records.Count; i++)
         if (_records[i].WellName == wellName)
            result.Add(i);
      return result;
   }

   /// <summary>
   /// Gets pressure measurements for a record.
   /// Reads from CONPRES or, if absent, from the PRESSURE array.
   /// </summary>
   public float[] GetPressure(int recordIndex)
   {
      var record = _records[recordIndex];
      // CONPRES takes precedence when both are present. If the record has neither CONPRES nor
      // PRESSURE, this throws KeyNotFoundException.
      return TryFindAndReadRealArray("CONPRES", record) ?? FindAndReadRealArray("PRESSURE", record);
   }

   /// <summary>
   /// Gets depth measurements for a record.
   /// Reads from CONDEPTH or, if absent, from the DEPTH array.
   /// </summary>
   public float[] GetDepth(int recordIndex)
   {
      var record = _records[recordIndex];
      return TryFindAndReadRealArray("CONDEPTH", record) ?? FindAndReadRealArray("DEPTH", record);
   }

   /// <summary>
   /// Gets an integer data array from a RFT record by keyword name.
   /// </summary>
   public int[] GetInteData(string arrayName, int recordIndex)
   {
      var record = _records[recordIndex];
      return FindAndReadInteArray(arrayName, record);
   }

   /// <summary>
   /// Gets a real (float) data array from a RFT record by keyword name.
   /// </summary>
   public float[] GetRealData(string arrayName, int recordIndex)
   {
      var record = _records[recordIndex];
      return FindAndReadRealArray(arrayName, record);
   }

   /// <summary>
   /// Gets a real (float) data array from a RFT record, or null if the keyword is not present.
   /// </summary>
   public float[]? TryGetRealData(string arrayName, int recordIndex)
   {
      var record = _records[recordIndex];
      return TryFindAndReadRealArray(arrayName, record);
   }

   public void Dispose() { _reader.Dispose(); }

   #endregion

   #region Private methods

   // Index all RFT records by grouping: each "TIME" keyword starts a new record.
   // At each TIME, look ahead for WELLETC within the same record to get the well name.
   private List<RftRecord> BuildRecordIndex()
   {
      var records = new List<RftRecord>();

      var allHeaders = _reader.Headers;
      for (var i = 0; i < allHeaders.Count; i++)
      {
         // Headers before the first TIME belong to no record. A record always starts at a TIME
         // header and ends before the next one.
         if (allHeaders[i].Keyword != "TIME")
            continue;

         // Found a TIME keyword. Look ahead for WELLETC to get the well name.
         var wellName   = "";
         var startIndex = i;
         var endIndex   = -1;

         for (var j = i + 1; j < allHeaders.Count; j++)
         {
            // Stop looking for WELLETC if we hit the next TIME (record boundary)
            if (allHeaders[j].Keyword == "TIME")
               break;

            if (allHeaders[j].Keyword != "WELLETC")
               continue;

            // WELLETC is read here during indexing, once per record, so the constructor already
            // reads data and not only headers.
            var letc = _reader.GetCharArray(j);
            // A record with no WELLETC, or with fewer than two WELLETC elements, gets an empty
            // well name and is still counted as a record.
            wellName = letc.Length > 1
                          ? letc[1].Trim() // the well name is the second WELLETC element
                          : "";
            break;
         }

         // Find the end of this record (next TIME or end of headers)
         endIndex = allHeaders.Count;
         for (var j = i + 1; j < allHeaders.Count; j++)
            if (allHeaders[j].Keyword == "TIME")
            {
               endIndex = j;
               break;
            }

         // Patch the EndIndex of the previous record if we have one
         if (records.Count > 0)
            records[^1] = records[^1] with { EndIndex = i };

         records.Add(new RftRecord(wellName, startIndex, endIndex));
      }

      return records;
   }

   private float[] FindAndReadRealArray(string keyword, RftRecord record)
   {
      var allHeaders = _reader.Headers;
      // The first matching keyword inside the record wins; a later duplicate in the same record is
      // never returned.
      for (var i = record.StartIndex; i < record.EndIndex; i++)
         if (allHeaders[i].Keyword == keyword)
            return _reader.GetRealArray(i);

      throw new KeyNotFoundException($"Array '{keyword}' not found in RFT record for well '{record.WellName}'");
   }

   private float[]? TryFindAndReadRealArray(string keyword, RftRecord record)
   {
      var allHeaders = _reader.Headers;
      for (var i = record.StartIndex; i < record.EndIndex; i++)
         if (allHeaders[i].Keyword == keyword)
            return _reader.GetRealArray(i);

      return null;
   }

   private int[] FindAndReadInteArray(string keyword, RftRecord record)
   {
      var allHeaders = _reader.Headers;
      for (var i = record.StartIndex; i < record.EndIndex; i++)
         if (allHeaders[i].Keyword == keyword)
            return _reader.GetInteArray(i);

      throw new KeyNotFoundException($"Array '{keyword}' not found in RFT record for well '{record.WellName}'");
   }

   /// <summary>
   /// StartIndex is the position of the TIME header. EndIndex is exclusive: the next TIME header,
   /// or the header count for the last record.
   /// </summary>
   private sealed record RftRecord(string WellName, int StartIndex, int EndIndex);
   #endregion
}
