using System.Diagnostics;

namespace Tests;

/// <summary>Runs the stand-in calendar servers on a data file, as a process of their own.</summary>
public sealed class CalendarServer : IDisposable
{
    private readonly Process _process;
    private readonly string _dataFile = Path.GetTempFileName();

    /// <summary>With https, the server also listens with TLS and writes its certificate to CertificateFile.</summary>
    public CalendarServer(string data, bool https = false)
    {
        File.WriteAllText(_dataFile, data);
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
        foreach (var argument in new[] { Path.Combine(AppContext.BaseDirectory, "CalendarServers.dll"), _dataFile, "--http", "0" }
            .Concat(https ? ["--https", "0", "--cert-pem", CertificateFile] : []))
        {
            start.ArgumentList.Add(argument);
        }
        _process = Process.Start(start)!;
        HttpAddress = _process.StandardOutput.ReadLine()!.Split(": ")[1];
        HttpsAddress = https ? _process.StandardOutput.ReadLine()!.Split(": ")[1] : null;
    }

    public string HttpAddress { get; }

    public string? HttpsAddress { get; }

    public string CertificateFile { get; } = Path.GetTempFileName();

    public void Dispose()
    {
        _process.Kill();
        _process.WaitForExit();
        File.Delete(_dataFile);
        File.Delete(CertificateFile);
    }
}
