using CyveTor.ClientPlugins.Timelines.FileSource;
using CyveTor.ClientPlugins.Timelines.FileSource.Wizard;
using Microsoft.Extensions.DependencyInjection;

namespace Tests;

public class FileSourceTests
{
    private static readonly CsvFileSourceSettingsDto Settings = new(";", true, 0, 1, 2, 3, null);

    private static string WriteCsv(Host host, params string[] lines)
    {
        var fileName = Path.Combine(host.Root, "work.csv");
        File.WriteAllLines(fileName, lines);
        return fileName;
    }

    private static Oblatix.CyveTor.Plugins.Timelines.Timeline CsvTimeline(Host host, string fileName) =>
        host.Timeline(new
        {
            Type = FileSourcePlugin.TimelineTypeName,
            SourceAddress = fileName,
            Properties = new Dictionary<string, object> { ["FileSourceType"] = "Csv", ["CsvSourceSettings"] = Settings }
        });

    [Fact]
    public void PluginsListsTheFileTimeline()
    {
        using var host = new Host();

        var lines = host.Plugins();
        Assert.Contains("timeline type: CyveTor/FileSource (CyveTor.Plugin.FileSource.Name, several instances: True)", lines);
        Assert.Contains("timeline factory: CyveTor/FileSource -> CyveTor.ClientPlugins.Timelines.FileSource.Wizard.FileSourceTimeline", lines);
        Assert.Contains("source type: CyveTor/FileSource (CyveTor.Plugin.FileSource.NewTitle)", lines);
        Assert.Contains("activity fetcher: CyveTor/FileSource -> CyveTor.ClientPlugins.Timelines.FileSource.FileSourceActivityFetcher", lines);
    }

    [Fact]
    public void ActivitiesAreTheRowsOfTheDaysInEndTimeOrderAndTheirGroups()
    {
        using var host = new Host();
        var fileName = WriteCsv(host,
            "Start;End;Title;Group",
            "2026-03-02 09:00;2026-03-02 10:00;\"Design; review\";Work",
            "",
            "2026-03-01 23:00;2026-03-02 08:30;Night;  ",
            "2026-03-03 08:00;2026-03-03 08:30;Mail",
            "2026-03-04 00:00;2026-03-04 01:00;Later;Work");

        var lines = host.Activities(CsvTimeline(host, fileName), "2026-03-02", "2026-03-03");

        Assert.Equal(
        [
            "2026-03-01 23:00 - 2026-03-02 08:30 | work.csv #8AA0BC | Night",
            "2026-03-02 09:00 - 2026-03-02 10:00 | Work #0B1CFB | Design; review",
            "2026-03-03 08:00 - 2026-03-03 08:30 | work.csv #8AA0BC | Mail",
        ], lines);
    }

    [Fact]
    public void AMissingOrOversizeFileEndsInItsError()
    {
        using var host = new Host();
        var fileName = Path.Combine(host.Root, "missing.csv");
        var timeline = CsvTimeline(host, fileName);

        var missing = Assert.Throws<AggregateException>(() => host.Activities(timeline, "2026-03-02", "2026-03-02"));
        Assert.Equal($"InvalidFileNotFound: '{fileName}'", Assert.IsType<FileNotFoundException>(missing.GetBaseException()).Message);

        File.WriteAllBytes(fileName, new byte[FileSourceService.MaxFileSizeInMb * 1024 * 1024 + 1]);
        var oversize = Assert.Throws<AggregateException>(() => host.Activities(timeline, "2026-03-02", "2026-03-02"));
        Assert.IsType<InvalidOperationException>(oversize.GetBaseException());
    }

    [Fact]
    public async Task TheCacheKeepsRowsUntilSizeWriteTimeOrSettingsChange()
    {
        using var host = new Host();
        var service = host.Composition.Services.GetRequiredService<FileSourceService>();
        var updates = new List<string>();
        using var subscription = host.Composition.Services.GetRequiredService<IObservable<FileSourceCacheUpdated>>()
            .Subscribe(u => updates.Add(u.FileSource));
        var fileName = WriteCsv(host, "2026-03-02 09:00;2026-03-02 10:00;A;");
        var first = await service.LoadItemsAsync(fileName, Settings, default);

        Assert.Same(first, await service.LoadItemsAsync(fileName, Settings with { }, default));
        Assert.Equal([fileName], updates);

        var otherSettings = await service.LoadItemsAsync(fileName, Settings with { TitleColumn = 3 }, default);
        Assert.NotSame(first, otherSettings);

        File.SetLastWriteTimeUtc(fileName, DateTime.UtcNow.AddMinutes(1));
        var touched = await service.LoadItemsAsync(fileName, Settings, default);
        Assert.NotSame(first, touched);
        Assert.Equal("A", touched.Single().Title);

        File.AppendAllLines(fileName, ["2026-03-02 11:00;2026-03-02 12:00;B;"]);
        Assert.Equal(["A", "B"], (await service.LoadItemsAsync(fileName, Settings, default)).Select(e => e.Title));
        Assert.Equal(4, updates.Count);
    }

    [Fact]
    public async Task AFileThatFailsToParseIsNotWatched()
    {
        using var host = new Host();
        var service = host.Composition.Services.GetRequiredService<FileSourceService>();
        var updates = new List<string>();
        using var subscription = host.Composition.Services.GetRequiredService<IObservable<FileSourceCacheUpdated>>()
            .Subscribe(u => updates.Add(u.FileSource));
        var fileName = WriteCsv(host, "2026-03-02 09:00;\"2026-03-02 10:00;A;");

        await Assert.ThrowsAsync<Microsoft.VisualBasic.FileIO.MalformedLineException>(() => service.LoadItemsAsync(fileName, Settings, default));
        File.AppendAllLines(fileName, ["2026-03-02 11:00;2026-03-02 12:00;B;"]);
        await Task.Delay(TimeSpan.FromSeconds(2.5));

        Assert.Equal([fileName], updates);
    }
}
