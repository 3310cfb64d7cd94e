// Stand-in for the CyveTor client's log: writes to the console.
using System;

namespace Oblatix.CyveTor.Shared.Logging;

public static class ApplicationLog
{
    public static void WriteInfo(string format, params object[] args) => Write("INFO", format, args);

    public static void WriteError(string format, params object[] args) => Write("ERROR", format, args);

    public static void WriteError(Exception ex) => Write("ERROR", ex.ToString(), Array.Empty<object>());

    private static void Write(string level, string format, object[] args)
        => Console.WriteLine($"[{level}] " + (args.Length == 0 ? format : string.Format(format, args)));
}
