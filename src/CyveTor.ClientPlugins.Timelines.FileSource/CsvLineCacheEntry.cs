using Oblatix.CyveTor.Shared.Intervals;

namespace CyveTor.ClientPlugins.Timelines.FileSource
{
    /// <summary>
    /// One parsed row of a file source: its line, title, group and local time range.
    /// </summary>
    public record CsvLineCacheEntry(long SourceLine, string Title, string? Group, Interval<DateTime> LocalInterval);
}
