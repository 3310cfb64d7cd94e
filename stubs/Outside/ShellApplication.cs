// Stand-in for the Windows shell's "Shell.Application" COM object (File Explorer), which this machine lacks: its open
// windows come from shell-windows.json in the stand-ins' data folder, e.g. [{"HWND": 1001, "LocationURL": "file:///home/u/Docs"}].
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.Json;

namespace Stubs.Outside;

[ProgId("Shell.Application")]
public class ShellApplication
{
    public IEnumerable<ShellWindow> Windows()
    {
        var file = StubData.PathOf("shell-windows.json");
        return File.Exists(file) ? JsonSerializer.Deserialize<List<ShellWindow>>(File.ReadAllText(file)) : Array.Empty<ShellWindow>();
    }
}

public class ShellWindow
{
    public long HWND { get; set; }
    public string LocationURL { get; set; }
}
