using System.Globalization;
using CyveTor.ClientPlugins.Timelines.FileSource.Wizard;
using Oblatix.CyveTor.Shared.Intervals;

namespace CyveTor.ClientPlugins.Timelines.FileSource
{
    public class FileSourceService
    {
        public const int MaxFileSizeInMb = 10;

        private readonly FileSourceCache _fileSourceCache;

        public FileSourceService(FileSourceCache fileSourceCache)
        {
            _fileSourceCache = fileSourceCache;
        }

        public Task<CsvLineCacheEntry[]> LoadItemsAsync(string fileName, CsvFileSourceSettingsDto settings, CancellationToken cancellationToken)
        {
            return Task.Run(() => _fileSourceCache.GetOrCache(fileName, settings, cancellationToken, ReadCsvRows, MaxFileSizeInMb), cancellationToken);
        }

        private static CsvLineCacheEntry[] ReadCsvRows(string fileName, CsvFileSourceSettingsDto settings, CancellationToken cancellationToken)
        {
            var entries = new List<CsvLineCacheEntry>();
            foreach (var row in CsvLineReader.GetCsvRows(fileName, settings.Delimiter, settings.HasFieldsEnclosedInQuotes))
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (TryReadTime(row, settings.StartColumn, settings, out var start) && TryReadTime(row, settings.EndColumn, settings, out var end))
                {
                    entries.Add(new CsvLineCacheEntry(row.LineNumber, Column(row, settings.TitleColumn) ?? string.Empty,
                        settings.GroupColumn is int groupColumn ? Column(row, groupColumn) : null, Interval.Create(start, end)));
                }
            }
            return entries.ToArray();
        }

        private static string? Column(CsvLine row, int column) => column < row.Columns.Length ? row.Columns[column] : null;

        private static bool TryReadTime(CsvLine row, int column, CsvFileSourceSettingsDto settings, out DateTime time)
        {
            var text = Column(row, column);
            return settings.DateTimeFormat == null
                ? DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out time)
                : DateTime.TryParseExact(text, settings.DateTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out time);
        }
    }
}
