// Replacement for the JumpList package's automatic destinations (not served here): reads the DestList stream of an
// automatic jump-list file, an OLE compound file, with OpenMcdf.
using System.Text;
using OpenMcdf;

namespace JumpList.Automatic;

/// <summary>One file that a jump list remembers, and when it was last used.</summary>
public record DestListEntry(string Path, DateTime LastModified);

public class AutomaticDestination
{
    // The DestList layout: a 32-byte header holding the entry count at offset 4, then per entry a fixed part
    // whose last-used FILETIME is at offset 100 and path length (in UTF-16 characters) at offset 128, the path,
    // and 4 bytes more.
    private const int HeaderSize = 32;
    private const int EntryCountOffset = 4;
    private const int LastModifiedOffset = 100;
    private const int PathLengthOffset = 128;
    private const int EntryTrailerSize = 4;

    private AutomaticDestination(IReadOnlyList<DestListEntry> destListEntries)
    {
        DestListEntries = destListEntries;
    }

    public IReadOnlyList<DestListEntry> DestListEntries { get; }

    public static AutomaticDestination Load(string fileName)
    {
        using var root = RootStorage.OpenRead(fileName);
        using var stream = root.OpenStream("DestList");
        using var reader = new BinaryReader(stream);
        var header = reader.ReadBytes(HeaderSize);
        var count = BitConverter.ToInt32(header, EntryCountOffset);
        var entries = new List<DestListEntry>(count);
        for (var i = 0; i < count; i++)
        {
            var fixedPart = reader.ReadBytes(PathLengthOffset + 2);
            var lastModified = DateTime.FromFileTimeUtc(BitConverter.ToInt64(fixedPart, LastModifiedOffset));
            var pathLength = BitConverter.ToUInt16(fixedPart, PathLengthOffset);
            var path = Encoding.Unicode.GetString(reader.ReadBytes(pathLength * 2));
            reader.ReadBytes(EntryTrailerSize);
            entries.Add(new DestListEntry(path, lastModified));
        }
        return new AutomaticDestination(entries);
    }
}
