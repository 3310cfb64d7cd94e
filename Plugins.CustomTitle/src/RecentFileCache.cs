using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Oblatix.CyveTor.Shared.Logging;

namespace Plugins.CustomTitle;

/// <summary>
/// Keeps the document found for the last window, so that the same window answers without the rules and jump lists.
/// </summary>
public class RecentFileCache
{
    private int? processId;
    private string windowTitle;
    private DocumentInfo document;

    public DocumentInfo GetOrClearFromCache(ApplicationInfo application)
    {
        if (document != null && processId == application.ProcessId && windowTitle == application.WindowTitle)
            return document;

        document = null;
        return null;
    }

    public void Cache(ApplicationInfo application, DocumentInfo document)
    {
        processId = application.ProcessId;
        windowTitle = application.WindowTitle;
        this.document = document;
    }

    public bool CheckJumpListFileRetryExceeded(bool retryExceeded)
    {
        if (retryExceeded)
            ApplicationLog.WriteInfo("No recent file in the jump lists for {0}; the window title is kept.", windowTitle);
        return retryExceeded;
    }
}
