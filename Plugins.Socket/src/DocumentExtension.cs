using Newtonsoft.Json;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace Plugins.Socket;

public class DocumentExtension : WebSocketBehavior
{
    public DocumentExtension()
    {
        IgnoreExtensions = true;
    }

    protected override void OnMessage(MessageEventArgs incomingEvent)
    {
        var message = JsonConvert.DeserializeObject<BrowserMessage>(incomingEvent.Data);
        
        if (!message.ProcessId.HasValue)
        {
            // Handles Scenario when Document is started and there are already opened tabs.
            // Then process name will be right but processId will be nul.
            DocumentSocketServer.DocumentCacheByProcessName[message.ProcessName.ToLower()] = message; 
            return;
        }

        DocumentSocketServer.DocumentCacheById[message.ProcessId.Value] = message;
    }

    // Occurs when connection is established. Not utilized.
    protected override void OnOpen()
    {
    }

    // Occurs when connection is closed. Not utilized.
    protected override void OnClose(CloseEventArgs pe)
    {
    }

    // Occurs when report of error is made. Not utilized.
    protected override void OnError(ErrorEventArgs pe)
    {
    }
}
