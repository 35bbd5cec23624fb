// Stand-in for the calendar servers that the calendar plug-ins call, on 127.0.0.1: it serves what the JSON data
// file given to it holds, filtered by the asked time range, and refuses a wrong token or password.
//   CalendarServers DATA.json [--http PORT] [--https PORT --cert-pem FILE.pem]
// It prints each address it listens on, as "http: http://127.0.0.1:PORT" and "https: https://127.0.0.1:PORT".
using System.Net;
using System.Text.Json;
using CalendarServers;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

var data = JsonSerializer.Deserialize<CalendarData>(File.ReadAllText(args[0]), JsonSerializerOptions.Web)!;
var httpPort = int.Parse(Option("--http") ?? "5080");
var httpsPort = Option("--https");
var certificate = httpsPort == null ? null : Certificate.CreateSelfSigned(Option("--cert-pem") ?? "calendar-servers.pem");

var builder = WebApplication.CreateSlimBuilder();
builder.Logging.ClearProviders();
builder.WebHost.ConfigureKestrel(kestrel =>
{
    kestrel.Listen(IPAddress.Loopback, httpPort);
    if (certificate != null)
    {
        kestrel.Listen(IPAddress.Loopback, int.Parse(httpsPort!), listen => listen.UseHttps(certificate));
    }
});
var app = builder.Build();
GraphServer.Map(app, data.Graph);
EwsServer.Map(app, data.Ews);
GoogleServer.Map(app, data.Google);
await app.StartAsync();
foreach (var address in app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses)
{
    Console.WriteLine(address.Split(':')[0] + ": " + address);
}
await app.WaitForShutdownAsync();

string? Option(string name)
{
    var index = Array.IndexOf(args, name);
    return index >= 0 && index + 1 < args.Length ? args[index + 1] : null;
}
