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
