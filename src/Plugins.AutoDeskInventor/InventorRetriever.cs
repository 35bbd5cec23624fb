using System.Runtime.InteropServices;
using Oblatix.CyveTor.Common.Win32.COM;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using CyveTor.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;

namespace Plugins.AutoDeskInventor;

/// <summary>
/// Retrieves information about open Inventor documents attached to the
/// Inventor process.
/// </summary>
[DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.PerProcess)]
public class InventorRetriever : DocumentRetreiverBase
{
    private const uint RpcServerCallRetryLater = 0x8001010A;

    /// <summary>
    /// Checks whether the tracked application is Autodesk Inventor.
    /// </summary>
    /// <param name="application">Application information.</param>
    /// <returns>True if the application process is Inventor.</returns>
    protected override bool CheckForProcess(ApplicationInfo application)
    {
        // The match ignores case, so "inventor" and "INVENTOR" also count.
        return string.Equals(application.ProcessName, "Inventor", StringComparison.OrdinalIgnoreCase);
    }

    protected override DocumentInfo? RetrieveDocument(ApplicationInfo application)
    {
        try
        {
            var document = RetrieveDocumentInfo();
            if (document != null)
            {
                _updatedDocumentInfo[application.WindowTitle] = document;
            }
            return document;
        }
        catch (COMException e) when ((uint)e.HResult == RpcServerCallRetryLater)
        {
            return _updatedDocumentInfo.GetValueOrDefault(application.WindowTitle);
        }
    }

    /// <summary>
    /// Retrieves information about the active Inventor document.
    /// </summary>
    /// <returns>Document information for the active Inventor document,
    /// or null if the active document has no name.</returns>
    private DocumentInfo? RetrieveDocumentInfo()
    {
        DocumentInfo? document = null;

        dynamic? inventorApplicationObject = null;

        try
        {
            // This attaches to the already running Inventor instance; it does not start one.
            inventorApplicationObject =
                MarshalEx.GetActiveObject("Inventor.Application");
            dynamic inventorWrapper = new ReflectionDynamicWrapper(
                inventorApplicationObject);

            var activeDocument = inventorWrapper.ActiveDocument;
            dynamic documentWrapper = new ReflectionDynamicWrapper(
                activeDocument);

            var fullDocumentName = documentWrapper.FullDocumentName;
            // A null or empty full name yields null, so nothing is reported when no saved document
            // is active.
            if (string.IsNullOrEmpty(fullDocumentName))
            {
                return null;
            }
            document = new DocumentInfo();
            document.DocumentType = "Application";
            document.DocumentName = fullDocumentName;
            // The group is the file name alone, so "C:\Parts\shaft.ipt" gives the group
            // "shaft.ipt" and the name "C:\Parts\shaft.ipt".
            document.DocumentGroupName = Path.GetFileName(fullDocumentName);
        }
        finally
        {
            if (inventorApplicationObject != null)
            {
                // Releasing the application reference in finally lets it go even when the document
                // lookup throws, so no reference to the running Inventor instance is held between
                // lookups.
                Marshal.ReleaseComObject(inventorApplicationObject);
            }
        }

        return document;
    }

    private readonly Dictionary<string, DocumentInfo> _updatedDocumentInfo =
        new Dictionary<string, DocumentInfo>();
}
