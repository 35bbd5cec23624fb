using System;
using System.Collections.Generic;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using CyveTor.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;
using Oblatix.CyveTor.Common.Win32.COM;
using Oblatix.CyveTor.Common.Win32.Processes;

namespace Plugins.Visio;

[DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.DontUseCache)]
public class VisioRetriever : DocumentRetreiverBase
{
    private const uint RPC_E_SERVERCALL_RETRYLATER = 0x8001010A;

    protected override bool CheckForProcess(ApplicationInfo application)
    {
        return string.Equals(application.ProcessName, "VISIO", StringComparison.OrdinalIgnoreCase);
    }

    protected override DocumentInfo? RetrieveDocument(ApplicationInfo application)
    {
        dynamic? visioApplication = null;
        try
        {
            visioApplication = MarshalEx.GetActiveObject("Visio.Application");
            var activeDocument = ReflectionDynamicWrapperExtension.AsDynamicWrapper(visioApplication).ActiveDocument;
            string? fullName = ReflectionDynamicWrapperExtension.AsDynamicWrapper(activeDocument).FullName;
            if (string.IsNullOrEmpty(fullName))
                return null;
            var document = new DocumentInfo
            {
                DocumentGroupName = System.IO.Path.GetFileName(fullName),
                DocumentName = fullName,
                DocumentType = "Visio"
            };
            _cache[application.WindowTitle] = document;
            return document;
        }
        catch (System.Runtime.InteropServices.COMException e) when ((uint)e.HResult == RPC_E_SERVERCALL_RETRYLATER)
        {
            return _cache.GetValueOrDefault(application.WindowTitle);
        }
        finally
        {
            if (visioApplication != null)
                System.Runtime.InteropServices.Marshal.ReleaseComObject(visioApplication);
        }
    }

    private readonly Dictionary<string, DocumentInfo?> _cache = new();
}
