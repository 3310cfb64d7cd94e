using System.Runtime.InteropServices;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using CyveTor.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;
using Oblatix.CyveTor.Common.Win32.COM;
using Oblatix.CyveTor.Shared.Logging;

namespace Plugins.AutoCAD;

[DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.ApplicationLevel)]
public class AutoCADRetriever : DocumentRetreiverBase
{
    private const uint RPC_E_SERVERCALL_RETRYLATER = 0x8001010A; // Call was rejected by callee, retry later.
    protected override bool CheckForProcess(ApplicationInfo application)
        => string.Equals(application.ProcessName, RaldarixPluginToolkit.CyveTor.EventTracker.Core.Helpers.Constants.S00004x0001c2f2, StringComparison.Ordinal);

    private readonly Dictionary<string, DocumentInfo> _cache = new();

    protected override DocumentInfo GetDocumentInfo(ApplicationInfo application)
    {
        var key = application.WindowTitle ?? string.Empty;
        for (var attempt = 1; ; attempt++)
        {
            try
            {
                dynamic autoCad = MarshalEx.GetActiveObject("AutoCAD.Application");
                string fullName = autoCad.ActiveDocument.FullName;
                return _cache[key] = new DocumentInfo
                {
                    DocumentName = fullName,
                    DocumentGroupName = Path.GetFileName(fullName),
                    DocumentType = "AutoCAD Drawing",
                };
            }
            catch (COMException ex) when ((uint)ex.HResult == RPC_E_SERVERCALL_RETRYLATER && attempt < 10)
            {
                Thread.Sleep(100);
            }
            catch (Exception ex)
            {
                ApplicationLog.WriteError(ex);
                return _cache.GetValueOrDefault(key);
            }
        }
    }
}
