/*
 * Reports the folder open in a file explorer window as its document. For explorer processes it
 * walks the shell's open windows and takes the one whose handle is the tracked window's and whose
 * location is a file URI. It gives that path as the document, with the folder's name as the group.
 */
using System;
using System.IO;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using CyveTor.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;
using Oblatix.CyveTor.Common.Win32.COM;
using Oblatix.CyveTor.Shared.Logging;

namespace Plugins.FileExplorer
{
    [DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.DiscardDocumentInfo)]
    public class FileExplorerRetriever : DocumentRetreiverBase
    {
        protected override bool CheckForProcess(ApplicationInfo application)
            => string.Equals(application.ProcessName, "explorer", StringComparison.OrdinalIgnoreCase);

        protected override DocumentInfo GetDocumentInfo(ApplicationInfo application)
        {
            try
            {
                dynamic shell = MarshalEx.GetActiveObject("Shell.Application");
                foreach (var window in shell.Windows())
                {
                    string url = window.LocationURL;
                    // Windows with other handles or with non-file locations are skipped; if none
                    // matches, null is returned.
                    if ((long)window.HWND != application.WindowHandle.ToInt64() || !Uri.TryCreate(url, UriKind.Absolute, out var uri) || !uri.IsFile)
                        continue;

                    var path = uri.LocalPath;
                    var folder = Path.GetFileName(path.TrimEnd('\\', '/'));
                    return new DocumentInfo
                    {
                        DocumentName = path,
                        DocumentGroupName = string.IsNullOrEmpty(folder) ? path : folder,
                        DocumentType = "Folder",
                    };
                }
            }
            catch (Exception ex)
            {
                ApplicationLog.WriteError(ex);
            }

            return null;
        }
    }
}
