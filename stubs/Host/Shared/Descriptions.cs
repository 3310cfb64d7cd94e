// Stand-in for the CyveTor client's text helpers for activities imported by plug-ins.
using System;

namespace Oblatix.CyveTor.Shared.Reporting.ActivityReport;

public static class PluginDescriptionExtensions
{
    public static string GetPluginDetailsDescription(this string displayName, string description) =>
        string.IsNullOrEmpty(description) ? displayName : displayName + Environment.NewLine + description;

    public static string GetPluginTooltipDescription(this string displayName, string description) =>
        string.IsNullOrEmpty(description) ? displayName : displayName + ": " + description;
}
