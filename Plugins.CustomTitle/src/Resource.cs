/*
 * Holds the default text of the custom title rules file, whose comment lines describe the
 * tab-separated rule format.
 */
namespace Plugins.CustomTitle;

internal static class Resource
{
    /// <summary>
    /// The \t and \n escapes are the real tabs and line breaks that the format needs.
    /// </summary>
    public const string DefaultRulesContent =
        "# Custom title rules: one rule a line, columns separated by a tab. Lines starting with # are skipped.\n" +
        "# process\tgroup pattern\t[name pattern]\t[group replacement]\t[name replacement]\n" +
        "# The group (and name) is the first non-empty group the pattern captures in the window title, or the replacement\n" +
        "# built from the pattern's match; without a name pattern the name is the group.\n" +
        "# Example: notepad\t^(.*) - Notepad$\n";
}
