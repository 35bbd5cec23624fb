// Stand-in for the host application: runs the plug-ins' jobs from the command line.
using System.Globalization;
using System.Text.Json;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using PluginHost;

var arguments = args.ToList();
var dataDir = TakeOption(arguments, "--data") ?? Path.Combine(Path.GetTempPath(), "CyveTorPluginHost", "data");
var settingsFile = TakeOption(arguments, "--settings");
var settings = settingsFile == null
    ? new Dictionary<string, object?>()
    : JsonSerializer.Deserialize<Dictionary<string, object?>>(File.ReadAllText(settingsFile))!;

using var composition = new PluginComposition(Path.GetFullPath(dataDir), settings);
var output = Console.Out;
try
{
    switch (arguments.FirstOrDefault())
    {
        case "plugins":
            Commands.Plugins(composition, output);
            return 0;
        case "activities" when arguments.Count >= 4:
            Commands.Activities(composition, composition.LoadTimeline(arguments[1]), Date(arguments[2]), Date(arguments[3]), output);
            return 0;
        case "dayview" when arguments.Count >= 4:
            Commands.DayView(composition, composition.LoadTimeline(arguments[1]), Date(arguments[2]), Date(arguments[3]), output);
            return 0;
        case "document" when arguments.Count >= 3:
            var application = new ApplicationInfo
            {
                ProcessName = arguments[1],
                WindowTitle = arguments[2],
                ProcessId = arguments.Count > 3 ? int.Parse(arguments[3]) : Environment.ProcessId
            };
            Commands.Document(composition, application, output);
            return 0;
        default:
            Console.Error.WriteLine("usage: PluginHost [--settings FILE.json] [--data DIR] plugins | activities TIMELINE.json FROM TO | dayview TIMELINE.json FROM TO | document PROCESS TITLE [PID]");
            return 2;
    }
}
catch (Exception e)
{
    Console.Error.WriteLine("error: " + (e is AggregateException aggregate ? aggregate.GetBaseException() : e).Message);
    return 1;
}

static DateTime Date(string text) => DateTime.Parse(text, CultureInfo.InvariantCulture);

static string? TakeOption(List<string> arguments, string name)
{
    var index = arguments.IndexOf(name);
    if (index < 0 || index + 1 >= arguments.Count)
    {
        return null;
    }
    var value = arguments[index + 1];
    arguments.RemoveRange(index, 2);
    return value;
}
