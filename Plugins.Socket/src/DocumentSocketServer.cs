using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Timers;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Logging;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace Plugins.Socket;

public partial class DocumentSocketServer
{
    /// <summary>
    /// Cache consisting of all processes that are currently open in browser.
    /// </summary>
    public static LruCache<int?, BrowserMessage> DocumentCacheById { get; private set; }
     
    /// <summary>
    /// Cache consisting of all processes that are currently open in browser.
    /// This cache corresponds to processes without identifier.
    /// Key ProcessName is always lowered.
    /// </summary>
    public static LruCache<string, BrowserMessage> DocumentCacheByProcessName { get; private set; }

    public static Dictionary<string, string> _mapProcessNames = new() {
        { "librewolf",    "firefox" },
        { "thunderbird",  "firefox" },
        { "zen",          "firefox" },
        { "zen-browser",  "firefox" },
        { "zen_browser",  "firefox" }
    };

    private int port;
    private WebSocketServer webSocketServer;

    public DocumentSocketServer()
    {
        int? capacity = null;
        port = 3657;
        var cacheDuration = TimeSpan.FromMinutes(15);

        var cleanTimer = new Timer()
        {
            AutoReset = true,
            Interval = 600000 //(600.000ms) 10 minutes
        };
        cleanTimer.Elapsed += (sender, args) => Clean();
        cleanTimer.Start();

        DocumentCacheByProcessName = new LruCache<string, BrowserMessage>(maxCount: capacity, maxDuration: cacheDuration, maxSize: capacity, onCalculateSize: null, timeout: null, cacheNullValues: true);
        DocumentCacheById = new LruCache<int?, BrowserMessage>(maxCount: capacity, maxDuration: cacheDuration, maxSize: capacity, onCalculateSize: null, timeout: null, cacheNullValues: true);
        Clean();
    }

    public static DocumentInfo GetDocument(string processName, int? processId)
    {
        var message = GetMessage(processName, processId);
        if (message == null)
            return null;
        
        return GetDocument(message);
    }
    
    private static DocumentInfo GetDocument(BrowserMessage message)
    {
        if (message.DocumentType == null) 
            return GetDocumentByUrl(message);
        
        var type = message.DocumentType;
        var name = message.DocumentName ?? GetName(message.Document, type);
        if (name == null)
            return null;
        
        var group = message.DocumentGroup ?? GetGroup(name, type);

        var result = new DocumentInfo
        {
            DocumentGroupName = group,
            DocumentName = name,
            DocumentType = type,            
            Title = message.Title
        };
        return result;
    }

    private static DocumentInfo GetDocumentByUrl(BrowserMessage message)
    {
        message.Document = message.Url;
        message.DocumentType = "url";
        return GetDocument(message);
    }
    
    private static string GetName(string document, string type)
    {
        switch (type)
        {
            case "file":
            {
                var uri = UriParserHelper.TryParse(document);
                return uri == null ? null : uri.ToString();
            }
            default:
                return document;
        }
    }
    
    private static string GetGroup(string name, string type)
    {
        switch (type)
        {
            case "url":
            {
                var uri = UriParserHelper.TryParse(name);
                return uri == null ? null : uri.Host;
            }
            case "file":
                return Path.GetFileName(name);
            default:
                return name;
        }
    }

    public static bool? IsPrivate(string processName, int? processId)
    {
        var message = GetMessage(processName, processId);

        return message?.IsPrivate;
    }

    private static BrowserMessage GetMessage(string processName, int? processId)
    {
        // Try getting from Cache
        var message = DocumentCacheById.GetValueOrDefault(processId);
        if (message == null)
        {
            var name = _mapProcessNames.GetValueOrDefault(processName.ToLower())?.ToLower() ?? processName.ToLower();
            message = DocumentCacheByProcessName.GetValueOrDefault(name);
        }
        
        return message;
    }
}
