using System.Diagnostics;

namespace Tests;

/// <summary>Runs the stand-in calendar servers on a data file, as a process of their own.</summary>
public sealed class CalendarServer : IDisposable
{
    private readonly Process _process;
    private readonly string _dataFile = Path.GetTempFileName();

    public CalendarServer(string data)
    {
        File.WriteAllText(_dataFile, data);
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
        foreach (var argument in new[] { Path.Combine(AppContext.BaseDirectory, "CalendarServers.dll"), _dataFile, "--http", "0" })
        {
            start.ArgumentList.Add(argument);
        }
        _process = Process.Start(start)!;
        HttpAddress = _process.StandardOutput.ReadLine()!.Split(": ")[1];
    }

    public string HttpAddress { get; }

    public void Dispose()
    {
        _process.Kill();
        _process.WaitForExit();
        File.Delete(_dataFile);
    }
}
