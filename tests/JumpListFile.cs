using System.Buffers.Binary;
using System.Text;
using OpenMcdf;

namespace Tests;

/// <summary>Writes an automatic-destinations jump list (version 4 DestList) holding the given recent items.</summary>
public static class JumpListFile
{
    public static void Write(string file, params (string Path, DateTime LastUsed)[] items)
    {
        var data = new MemoryStream();
        var header = new byte[32];
        // The header starts with version 4, then the entry count; the rest stays zero.
        BinaryPrimitives.WriteInt32LittleEndian(header, 4);
        BinaryPrimitives.WriteInt32LittleEndian(header.AsSpan(4), items.Length);
        data.Write(header);
        foreach (var (path, lastUsed) in items)
        {
            // Each entry is 0x7E (126) bytes: last-used FILETIME at 0x60, path length in UTF-16
            // characters at 0x7C, the rest zero.
            var entry = new byte[0x7E];
            BinaryPrimitives.WriteInt64LittleEndian(entry.AsSpan(0x60), lastUsed.ToFileTimeUtc());
            BinaryPrimitives.WriteUInt16LittleEndian(entry.AsSpan(0x7C), (ushort)path.Length);
            data.Write(entry);
            data.Write(Encoding.Unicode.GetBytes(path));
            data.Write(new byte[4]);
        }
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        using var root = RootStorage.Create(file);
        using var stream = root.CreateStream("DestList");
        stream.Write(data.ToArray());
    }
}
