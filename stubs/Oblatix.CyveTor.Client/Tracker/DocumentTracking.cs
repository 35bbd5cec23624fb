// Stand-in for the host client's document tracking: what the document retrievers implement and get.
namespace CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking
{
    public interface IDocumentRetreiver
    {
        DocumentInfo GetDocument(ApplicationInfo application);
    }

    public enum DocumentCacheOption
    {
        Cache,
        PerProcess,
        Each,
        DontUseCache
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DocumentRetreiverAttribute : Attribute
    {
        public DocumentCacheOption DocumentCacheOption { get; set; }
        public int CallOrder { get; set; }
    }

    public class DocumentInfo
    {
        public string DocumentName { get; set; }
        public string DocumentGroupName { get; set; }
        public string DocumentType { get; set; }
    }

    public class ApplicationInfo
    {
        /// <summary>The process name without extension, as Process.ProcessName gives it.</summary>
        public string ProcessName { get; set; }
        public string WindowTitle { get; set; }
        public int? ProcessId { get; set; }
    }
}

namespace CyveTor.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking
{
    using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

    /// <summary>Asks for a document only for an application that the retriever takes.</summary>
    public abstract class DocumentRetreiverBase : IDocumentRetreiver
    {
        public DocumentInfo GetDocument(ApplicationInfo application) =>
            CheckForProcess(application) ? RetrieveDocument(application) : null;

        protected abstract bool CheckForProcess(ApplicationInfo application);

        protected abstract DocumentInfo? RetrieveDocument(ApplicationInfo application);
    }
}
