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

public static class ThreadHelper
{
    public static void QueueUserWorkItem(Action action) => System.Threading.ThreadPool.QueueUserWorkItem(_ => action());
}

public static class ColorHelper
{
    public static int RgbValuesToColor(byte red, byte green, byte blue) => unchecked((int)0xFF000000) | red << 16 | green << 8 | blue;

    /// <summary>ARGB of a "#rrggbb" or "#aarrggbb" colour; 0 when there is none.</summary>
    public static int ToArgb(string color)
    {
        if (string.IsNullOrEmpty(color))
            return 0;
        var value = Convert.ToUInt32(color.TrimStart('#'), 16);
        // Seven characters or fewer get an opaque alpha: "#ff0000" gives 0xFFFF0000, while
        // "#80ff0000" keeps its own alpha 0x80.
        return unchecked((int)(color.Length <= 7 ? 0xFF000000 | value : value));
    }
}

public static class EnumerableExtensions
{
    public static void Each<T>(this System.Collections.Generic.IEnumerable<T> items, Action<T> action)
    {
        foreach (var item in items)
            action(item);
    }
}

public static class RandomColorGenerator
{
    /// <summary>A colour picked by the key: the same key always gives the same colour.</summary>
    public static int GetRandomColor(string key)
    {
        var random = new Random(key.Aggregate(17, (hash, c) => unchecked(hash * 31 + c)));
        return ColorHelper.RgbValuesToColor((byte)random.Next(256), (byte)random.Next(256), (byte)random.Next(256));
    }
}
