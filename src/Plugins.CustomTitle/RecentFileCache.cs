using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.CustomTitle;

/// <summary>
/// Holds the document found for the window an application shows now, and counts the jump-list tries
/// for that window; both are dropped when the window changes.
/// </summary>
public class RecentFileCache
{
    private const int MaxJumpListFileRetries = 3;

    private (string ProcessName, int? ProcessId, string WindowTitle)? _window;
    private DocumentInfo? _document;
    private int _jumpListFileRetries;

    public DocumentInfo? GetOrClearFromCache(ApplicationInfo application)
    {
        SetWindow(application);
        return _document;
    }

    public void Cache(ApplicationInfo application, DocumentInfo documentInfo)
    {
        SetWindow(application);
        _document = documentInfo;
    }

    /// <summary>
    /// Counts one more jump-list try for the window; true once the tries have run out and the window
    /// title alone is to be kept.
    /// </summary>
    public bool CheckJumpListFileRetryExceeded(bool alwaysWindowTitle)
    {
        return ++_jumpListFileRetries >= MaxJumpListFileRetries && alwaysWindowTitle;
    }

    private void SetWindow(ApplicationInfo application)
    {
        var window = (application.ProcessName, application.ProcessId, application.WindowTitle);
        if (_window != window)
        {
            _window = window;
            _document = null;
            _jumpListFileRetries = 0;
        }
    }
}
