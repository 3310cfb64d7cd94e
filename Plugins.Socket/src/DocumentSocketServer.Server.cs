using System;
using System.Net;
using Oblatix.CyveTor.Shared.Logging;
using WebSocketSharp.Server;

namespace Plugins.Socket;

public partial class DocumentSocketServer
{
    /// <summary>
    /// Drops the expired browser messages and (re)starts the server on <see cref="port"/> when it isn't listening.
    /// </summary>
    private void Clean()
    {
        DocumentCacheById.RemoveExpired();
        DocumentCacheByProcessName.RemoveExpired();

        if (webSocketServer?.IsListening == true)
            return;

        try
        {
            webSocketServer = new WebSocketServer(IPAddress.Loopback, port, false);
            webSocketServer.AddWebSocketService<DocumentExtension>("/");
            webSocketServer.Start();
        }
        catch (Exception ex)
        {
            ApplicationLog.WriteError(ex);
        }
    }
}
