namespace CyveTor.ClientPlugins.Timelines.FileSource.Wizard
{
    /// <summary>
    /// How a CSV file is read: columns are counted from 0; a row whose start or end does not read as a
    /// time is left out. With no DateTimeFormat, times are read in the invariant culture.
    /// </summary>
    public record CsvFileSourceSettingsDto(
        string Delimiter,
        bool HasFieldsEnclosedInQuotes,
        int StartColumn,
        int EndColumn,
        int TitleColumn,
        int? GroupColumn,
        string? DateTimeFormat);
}
