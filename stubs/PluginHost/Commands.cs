// Stand-in for the host application's use of the plug-ins: one line of text per result.
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Oblatix.CyveTor.Client.Views.DayView;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Timelines;
using Oblatix.CyveTor.Shared.CyveTorGrammar;

namespace PluginHost;

public static class Commands
{
    public static void Plugins(PluginComposition composition, TextWriter output)
    {
        foreach (var plugin in composition.Plugins)
        {
            output.WriteLine("plugin: " + plugin.GetType().FullName);
        }
        var registry = composition.Registry;
        List(output, "timeline type", registry.TimelineTypes, type => $"({type.GetDefaultDisplayName()}, several instances: {type.AllowMultipleInstances})");
        List(output, "timeline factory", registry.TimelineFactories, factory => "-> " + factory().GetType().FullName);
        List(output, "entity factory", registry.TimelineEntityFactories, factory => "-> " + factory().GetType().FullName);
        List(output, "day view loader", registry.DayViewLoaders, loader => "-> " + loader.GetType().FullName);
        List(output, "add timeline page", registry.AddTimelineViewModelFactories, factory => "-> " + factory.Method.ReturnType.FullName);
        List(output, "source type", registry.SourceTypes, sourceType => $"({sourceType.GetTitle()})");
        List(output, "activity fetcher", registry.ActivityFetchers, fetcher => "-> " + fetcher.GetType().FullName);
        foreach (var retriever in composition.DocumentRetrievers)
        {
            output.WriteLine("document retriever: " + retriever.GetType().FullName);
        }
    }

    private static void List<T>(TextWriter output, string kind, Dictionary<string, T> entries, Func<T, string> describe)
    {
        foreach (var (name, entry) in entries)
        {
            output.WriteLine($"{kind}: {name} {describe(entry)}");
        }
    }

    /// <summary>The activities that the fetcher registered for the timeline's type gives for days from..to.</summary>
    public static void Activities(PluginComposition composition, Timeline timeline, DateTime from, DateTime to, TextWriter output)
    {
        var fetcher = composition.Registry.ActivityFetchers[timeline.TypeName];
        foreach (var activity in fetcher.Enumerate(timeline, (int)from.ToOADate(), (int)to.ToOADate(), string.Empty, DefaultNodeBehavior.Include))
        {
            output.WriteLine(Line(activity));
        }
    }

    /// <summary>What the day view loader registered for the timeline's type loads for from..to: its activities,
    /// or the error it reports for the timeline.</summary>
    public static void DayView(PluginComposition composition, Timeline timeline, DateTime from, DateTime to, TextWriter output)
    {
        var done = new TaskCompletionSource<(Dictionary<Timeline, DayViewLoadResult>? Results, Exception? Error)>();
        composition.Registry.DayViewLoaders[timeline.TypeName].BeginLoad(new Dictionary<Timeline, object> { [timeline] = null! }, from, to,
            (results, error) => done.TrySetResult((results, error)));
        if (!done.Task.Wait(TimeSpan.FromMinutes(1)))
        {
            throw new TimeoutException("The day view loader did not complete.");
        }
        var (loaded, loadError) = done.Task.Result;
        if (loadError != null)
        {
            output.WriteLine("error: " + loadError.GetBaseException().Message);
            return;
        }
        foreach (var activity in loaded![timeline].Activities)
        {
            output.WriteLine(Line(activity));
        }
    }

    public static string Line(Activity activity) =>
        $"{activity.StartTime:yyyy-MM-dd HH:mm} - {activity.EndTime:yyyy-MM-dd HH:mm} | {activity.Group.DisplayName} #{activity.Group.Color:X6} | {activity.DisplayName}"
        + (activity.IsActive ? "" : " | inactive");

    public static void Document(PluginComposition composition, ApplicationInfo application, TextWriter output)
    {
        foreach (var retriever in composition.DocumentRetrievers)
        {
            string answer;
            try
            {
                var document = retriever.GetDocument(application);
                answer = document == null
                    ? "none"
                    : $"group={document.DocumentGroupName} name={document.DocumentName} type={document.DocumentType}";
            }
            catch (Exception e)
            {
                answer = "error: " + e.Message;
            }
            output.WriteLine(retriever.GetType().Name + ": " + answer);
        }
    }
}
