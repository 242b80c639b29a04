// Stand-in for the jump-list reader library, which no package registry serves: it reads what the
// custom-title plug-in needs of an automatic-destinations jump list (*.automaticDestinations-ms),
// the recent items' paths and times, from the real file format: a compound file whose "DestList"
// stream holds a 32-byte header and then one entry per recent item.
using System.Buffers.Binary;
using System.Text;
using OpenMcdf;

namespace JumpList.Automatic;

public class DestListEntry
{
    public DestListEntry(string path, DateTimeOffset lastModified)
    {
        Path = path;
        LastModified = lastModified;
    }

    /// <summary>The item's full path, as Windows wrote it.</summary>
    public string Path { get; }

    /// <summary>When the item was last used.</summary>
    public DateTimeOffset LastModified { get; }
}

public class AutomaticDestination
{
    private const int HeaderSize = 32;

    public AutomaticDestination(string sourceFile)
    {
        using var root = RootStorage.OpenRead(sourceFile);
        using var stream = root.OpenStream("DestList");
        var data = new byte[stream.Length];
        stream.ReadExactly(data);
        DestListEntries = ReadEntries(data);
    }

    public List<DestListEntry> DestListEntries { get; }

    /// <summary>
    /// Header: version (int32), entry count (int32), pinned count, then counters. Each entry holds
    /// ids and the host name in its first 0x60 bytes, the last use as a FILETIME at 0x60, then the
    /// path's length in characters and the path in UTF-16: at 0x70 in version 1, at 0x7C followed by
    /// four more bytes in the later versions.
    /// </summary>
    private static List<DestListEntry> ReadEntries(byte[] data)
    {
        var version = BinaryPrimitives.ReadInt32LittleEndian(data);
        var count = BinaryPrimitives.ReadInt32LittleEndian(data.AsSpan(4));
        var (lengthOffset, trailer) = version == 1 ? (0x70, 0) : (0x7C, 4);
        var entries = new List<DestListEntry>(count);
        var offset = HeaderSize;
        for (var i = 0; i < count; i++)
        {
            var entry = data.AsSpan(offset);
            var lastModified = DateTimeOffset.FromFileTime(BinaryPrimitives.ReadInt64LittleEndian(entry[0x60..]));
            var pathLength = BinaryPrimitives.ReadUInt16LittleEndian(entry[lengthOffset..]) * 2;
            var path = Encoding.Unicode.GetString(entry.Slice(lengthOffset + 2, pathLength));
            entries.Add(new DestListEntry(path, lastModified));
            offset += lengthOffset + 2 + pathLength + trailer;
        }
        return entries;
    }
}
