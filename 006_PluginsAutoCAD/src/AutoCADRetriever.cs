using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using CyveTor.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;

namespace Plugins.AutoCAD;

[DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.ApplicationLevel)]
public class AutoCADRetriever : DocumentRetreiverBase
{
    private const uint RPC_E_SERVERCALL_RETRYLATER = 0x8001010A; // Call was rejected by callee, retry later.
    protected override bool CheckForProcess(ApplicationInfo application)
        => string.Equals(application.ProcessName, RaldarixPluginToolkit.CyveTor.EventTracker.Core.Helpers.Constants.S00004x0001c2f2, StringComparison.Ordinal);

    private readonly Dictionary<string, DocumentInfo> _cache = new();
}
