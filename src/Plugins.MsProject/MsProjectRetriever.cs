using System.Collections.Generic;
using System.IO;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using CyveTor.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;
using Oblatix.CyveTor.Common.Win32.COM;

namespace Plugins.MsProject;

/// <summary>
/// Document retriever for MS Project.
/// </summary>
[DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.Each)]
public class MsProjectRetriever : DocumentRetreiverBase
{
    private const uint RPC_E_SERVERCALL_RETRYLATER = 0x8001010A;
    private readonly Dictionary<string, DocumentInfo> _cache = new();

    /// <summary>
    /// Checks if process should be handled.
    /// </summary>
    protected override bool CheckForProcess(ApplicationInfo application)
    {
        // Only the process named "winproj", in any letter case, is handled.
        return string.Equals(application.ProcessName, "winproj", System.StringComparison.OrdinalIgnoreCase);
    }

    protected override DocumentInfo? RetrieveDocument(ApplicationInfo application)
    {
        try
        {
            var document = getProjectInfo();
            if (document != null)
                _cache[application.WindowTitle] = document;
            return document;
        }
        catch (System.Runtime.InteropServices.COMException e) when ((uint)e.HResult == RPC_E_SERVERCALL_RETRYLATER)
        {
            return _cache.GetValueOrDefault(application.WindowTitle);
        }
    }

    private DocumentInfo? getProjectInfo()
    {
        dynamic comObject = null;
        try
        {
            // Attaches to an already running instance through the running object table, so it
            // needs the application to be open.
            comObject = MarshalEx.GetActiveObject("MSProject.Application");
            var activeProject = ReflectionDynamicWrapperExtension.AsDynamicWrapper(comObject).ActiveProject;
            var fullPath = ReflectionDynamicWrapperExtension.AsDynamicWrapper(activeProject).Path;
            // A project that has never been saved has no path, so no document is reported for it.
            if (string.IsNullOrEmpty(fullPath))
                return null;
            // The document is the project's file: FullName holds its folder and file name.
            var fullName = ReflectionDynamicWrapperExtension.AsDynamicWrapper(activeProject).FullName;
            return new DocumentInfo
            {
                DocumentGroupName = Path.GetFileName(fullName),
                DocumentName = fullName,
                DocumentType = "MsProject"
            };
        }
        finally
        {
            // Releases the application reference on every exit, including early returns and
            // exceptions, so the COM object is not held until finalization.
            if (comObject != null)
                System.Runtime.InteropServices.Marshal.ReleaseComObject(comObject);
        }
    }
}
