using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using System.Text.Json;
using Oblatix.CyveTor.Plugins.Timelines;
using PluginHost;

namespace Tests;

/// <summary>Runs the PluginHost's composition on a data folder of the test's own.</summary>
public sealed class Host : IDisposable
{
    public Host(IDictionary<string, object?>? settings = null)
    {
        // The data folder sits one level down, as the rules watcher also watches the folder above it.
        Root = Directory.CreateTempSubdirectory("plugin-host-").FullName;
        DataDir = Path.Combine(Root, "data");
        Composition = new PluginComposition(DataDir, settings ?? new Dictionary<string, object?>());
    }

    public string Root { get; }

    public string DataDir { get; }

    public PluginComposition Composition { get; }

    public string[] Document(string process, string title, int processId = 1)
    {
        var output = new StringWriter();
        Commands.Document(Composition, new ApplicationInfo { ProcessName = process, WindowTitle = title, ProcessId = processId }, output);
        return Lines(output);
    }

    /// <summary>Writes a timeline file and loads it as the PluginHost does.</summary>
    public Timeline Timeline(object file)
    {
        var fileName = Path.Combine(Root, Guid.NewGuid() + ".json");
        File.WriteAllText(fileName, JsonSerializer.Serialize(file, JsonSerializerOptions.Web));
        return Composition.LoadTimeline(fileName);
    }

    public string[] Activities(Timeline timeline, string from, string to)
    {
        var output = new StringWriter();
        Commands.Activities(Composition, timeline, DateTime.Parse(from), DateTime.Parse(to), output);
        return Lines(output);
    }

    public string[] DayView(Timeline timeline, string from, string to)
    {
        var output = new StringWriter();
        Commands.DayView(Composition, timeline, DateTime.Parse(from), DateTime.Parse(to), output);
        return Lines(output);
    }

    public string[] Plugins()
    {
        var output = new StringWriter();
        Commands.Plugins(Composition, output);
        return Lines(output);
    }

    /// <summary>Runs the PluginHost program itself, with SSL_CERT_FILE set, and gives what it prints on its output.</summary>
    public static string[] Run(string certificateFile, params string[] arguments)
    {
        var start = new System.Diagnostics.ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "PluginHost.dll"));
        arguments.ToList().ForEach(start.ArgumentList.Add);
        start.Environment["SSL_CERT_FILE"] = certificateFile;
        using var process = System.Diagnostics.Process.Start(start)!;
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return output.Split('\n', StringSplitOptions.RemoveEmptyEntries);
    }

    public static string[] Lines(StringWriter output) =>
        output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);

    public void Dispose()
    {
        Composition.Dispose();
        Directory.Delete(Root, true);
    }
}
