using System.Text;
using PureHDF;

namespace Mimebex.Cmg.Io.Sr3.Internal;

// SR3 stores the dataset tables (NameRecordTable, ComponentTable, MasterTimeTable, …)
// as HDF5 compound datasets. They are read as a raw byte buffer plus the member layout,
// so this reads the record size once and decodes fields through the member offsets
// rather than assuming a packed struct. Numeric fields are decoded by their size.
//
// Internal: HDF5 lands here, not on the public Sr3 surface.
internal sealed class Sr3CompoundTable
{
    private readonly byte[] bytes;
    private readonly int recordSize;
    private readonly Dictionary<string, Member> members;

    private Sr3CompoundTable(byte[] bytes, int recordSize, Dictionary<string, Member> members)
    {
        this.bytes = bytes;
        this.recordSize = recordSize;
        this.members = members;
        // A trailing partial record is ignored, and a zero record size gives no rows. For example,
        // 100 bytes with 24-byte records gives 4 rows.
        Count = recordSize == 0 ? 0 : bytes.Length / recordSize;
    }

    internal int Count { get; }

    internal static Sr3CompoundTable Read(PureHDF.IH5Dataset dataset)
    {
        var recordSize = dataset.Type.Size;
        var members = new Dictionary<string, Member>(StringComparer.Ordinal);
        // If two members share a name, the later one's offset and size win.
        foreach (var member in dataset.Type.Compound.Members)
        {
            members[member.Name] = new Member(member.Offset, member.Type.Size);
        }

        var bytes = dataset.Read<byte[]>();
        return new Sr3CompoundTable(bytes, recordSize, members);
    }

    internal bool Has(string member) => members.ContainsKey(member);

    /// <summary>Decodes a fixed-length ASCII member, trimming the trailing NUL padding.</summary>
    internal string GetString(int row, string member)
    {
        if (!TryField(row, member, out var field))
        {
            return string.Empty;
        }

        // The text stops at the first NUL, and whatever follows it in the field is ignored.
        var terminator = field.IndexOf((byte)0);
        if (terminator >= 0)
        {
            field = field[..terminator];
        }

        // Bytes above 0x7F decode as '?'.
        return Encoding.ASCII.GetString(field).Trim();
    }

    internal long GetInt64(int row, string member)
    {
        if (!TryField(row, member, out var field))
        {
            return 0;
        }

        // A 1-byte member reads unsigned and wider ones signed, all in machine byte order. Any
        // other size gives 0.
        return field.Length switch
        {
            1 => field[0],
            2 => BitConverter.ToInt16(field),
            4 => BitConverter.ToInt32(field),
            8 => BitConverter.ToInt64(field),
            _ => 0,
        };
    }

    internal int GetInt32(int row, string member) => (int)GetInt64(row, member);

    internal double GetDouble(int row, string member)
    {
        if (!TryField(row, member, out var field))
        {
            return 0;
        }

        // A 4-byte float is widened to double; any other size gives 0.
        return field.Length switch
        {
            4 => BitConverter.ToSingle(field),
            8 => BitConverter.ToDouble(field),
            _ => 0,
        };
    }

    /// <summary>
    /// A missing member or an out-of-range row reports no field, and the getters then return empty
    /// or 0. A table without an Index member thus gives Index 0 on every row.
    /// </summary>
    private bool TryField(int row, string member, out ReadOnlySpan<byte> field)
    {
        field = default;
        if (row < 0 || row >= Count || !members.TryGetValue(member, out var info))
        {
            return false;
        }

        // For row 2, 24-byte records and offset 8, the field starts at 56. A start below zero is
        // refused as well as one running past the buffer.
        var start = row * recordSize + info.Offset;
        if (start < 0 || start + info.Size > bytes.Length)
        {
            return false;
        }

        field = bytes.AsSpan(start, info.Size);
        return true;
    }

    private readonly record struct Member(int Offset, int Size);
}
