// Stand-in for the CyveTor client's helpers, as the plug-ins call them.
using System;
using System.Linq;

namespace Oblatix.CyveTor.Shared.Helpers;

public static class UriParserHelper
{
    public static Uri TryParse(string value)
        => Uri.TryCreate(value, UriKind.Absolute, out var uri) ? uri : null;
}

public static class StringExtensions
{
    public static bool IsAnyOfIgnoringCase(this string value, params string[] candidates)
        => candidates.Any(c => string.Equals(value, c, StringComparison.OrdinalIgnoreCase));
}

public static class IOHelper
{
    public static void PerformIOActionWithRetry(Action action, int attempts = 3)
    {
        for (var attempt = 1; ; attempt++)
        {
            try
            {
                action();
                return;
            }
            catch (System.IO.IOException) when (attempt < attempts)
            {
                System.Threading.Thread.Sleep(100);
            }
        }
    }
}
