namespace CyveTor.ClientPlugins.Timelines.FileSource
{
    public record CsvLine(long LineNumber, string[] Columns);
}
