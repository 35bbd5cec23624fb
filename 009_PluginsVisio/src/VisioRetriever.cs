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
        return string.Equals(application.ProcessName, "VISIO.exe", StringComparison.OrdinalIgnoreCase);
    }
    
    private readonly Dictionary<string, DocumentInfo?> shapeCache = new();
}
