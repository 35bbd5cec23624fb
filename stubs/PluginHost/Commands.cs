// Stand-in for the host application's use of the plug-ins: one line of text per result.
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace PluginHost;

public static class Commands
{
    public static void Plugins(PluginComposition composition, TextWriter output)
    {
        foreach (var plugin in composition.Plugins)
        {
            output.WriteLine("plugin: " + plugin.GetType().FullName);
        }
        foreach (var retriever in composition.DocumentRetrievers)
        {
            output.WriteLine("document retriever: " + retriever.GetType().FullName);
        }
    }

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
