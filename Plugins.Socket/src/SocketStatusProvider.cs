using System;
using CyveTor.Client.Tracker.EventTracking.Handlers.StatusTracking;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.Socket;

[ApplicationStatusProviderAttribute(ApplicationStatusPriority = ApplicationStatusPriority.Low)]
public class SocketStatusProvider : IApplicationStatusProvider
{
    public ApplicationStatus? GetApplicationStatus(ActiveProcess process, IntPtr windowHandle)
    {
        var isPrivate = DocumentSocketServer.IsPrivate(process.ProcessName, process.ProcessId);
        if (!isPrivate.HasValue)
            return null;
        
        return isPrivate == false ? ApplicationStatus.Public : ApplicationStatus.Private;
    }
}
