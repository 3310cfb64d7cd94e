/*
 * Keeps the groups an Outlook import assigns activities to: one per category, plus a single
 * replaceable default group. Category lookup uses the first name in Outlook's semicolon-separated
 * category string and falls back to the default. A static table maps Outlook's category color
 * index to a color value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Oblatix.CyveTor.Plugins.Groups;
using Oblatix.CyveTor.Shared.Helpers;

namespace ClientPlugins.Timelines.OutlookCalendar;

/// <summary>
/// The list is mutated directly by callers via Add, and by SetDefaultGroup for the default entry.
/// </summary>
public class OutlookGroups : List<Group>
{
    /// <summary>
    /// Stays null until SetDefaultGroup is called, and GetGroup throws while it is null.
    /// </summary>
    private Group defaultGroup;
    public Group DefaultGroup => defaultGroup;

    /// <summary>
    /// Removes the previous default, when present, and appends the new one at the end. Repeated
    /// calls therefore leave only the latest default in the list, after any category groups added
    /// earlier.
    /// </summary>
    public void SetDefaultGroup(Group defaultGroup)
    {
        if (Contains(this.defaultGroup))
        {
            Remove(this.defaultGroup);
        }

        this.defaultGroup = defaultGroup;
        Add(this.defaultGroup);
    }

    /// <summary>
    /// Maps Outlook category color enumeration to a color value.
    /// </summary>
    /// <param name="outlookColor">Color of event in Outlook. Represented with number values 0-25.</param>
    /// <returns>Returns the color value representing the color defined by outlookColor parameter.</returns>
    public static int MapOutlookColorToColor(int outlookColor)
    {
        // Each supported index 0–25 builds a color from three channel values read from the Values
        // table and cast to byte. Several indexes reuse the same table entries, and any other
        // index throws.
        switch (outlookColor)
        {
            case 0:
                return ColorHelper.RgbValuesToColor((byte)Values.GetInt(4), (byte)Values.GetInt(5), (byte)Values.GetInt(6));
            case 1:
                return ColorHelper.RgbValuesToColor((byte)Values.GetInt(7), (byte)Values.GetInt(8), (byte)Values.GetInt(9));
            case 2:
                return ColorHelper.RgbValuesToColor((byte)Values.GetInt(10), (byte)Values.GetInt(11), (byte)Values.GetInt(12));
            case 3:
                return ColorHelper.RgbValuesToColor((byte)Values.GetInt(13), (byte)Values.GetInt(14), (byte)Values.GetInt(15));
            case 4:
                return ColorHelper.RgbValuesToColor((byte)Values.GetInt(16), (byte)Values.GetInt(17), (byte)Values.GetInt(18));
            case 5:
                return ColorHelper.RgbValuesToColor((byte)Values.GetInt(19), (byte)Values.GetInt(20), (byte)Values.GetInt(21));
            case 6:
                return ColorHelper.RgbValuesToColor((byte)Values.GetInt(22), (byte)Values.GetInt(23), (byte)Values.GetInt(24));
            case 7:
                return ColorHelper.RgbValuesToColor((byte)Values.GetInt(25), (byte)Values.GetInt(26), (byte)Values.GetInt(27));
            case 8:
                return ColorHelper.RgbValuesToColor((byte)Values.GetInt(28), (byte)Values.GetInt(29), (byte)Values.GetInt(30));
            case 9:
                return ColorHelper.RgbValuesToColor((byte)Values.GetInt(31), (byte)Values.GetInt(8), (byte)Values.GetInt(32));
            case 10:
                return ColorHelper.RgbValuesToColor((byte)Values.GetInt(33), (byte)Values.GetInt(34), (byte)Values.GetInt(35));
            case 11:
                return ColorHelper.RgbValuesToColor((byte)Values.GetInt(33), (byte)Values.GetInt(36), (byte)Values.GetInt(23));
            case 12:
                return ColorHelper.RgbValuesToColor((byte)Values.GetInt(37), (byte)Values.GetInt(38), (byte)Values.GetInt(39));
            case 13:
                return ColorHelper.RgbValuesToColor((byte)Values.GetInt(40), (byte)Values.GetInt(40), (byte)Values.GetInt(40));
            case 14:
                return ColorHelper.RgbValuesToColor((byte)Values.GetInt(41), (byte)Values.GetInt(41), (byte)Values.GetInt(41));
            case 15:
                return ColorHelper.RgbValuesToColor((byte)Values.GetInt(42), (byte)Values.GetInt(42), (byte)Values.GetInt(42));
            case 16:
                return ColorHelper.RgbValuesToColor((byte)Values.GetInt(43), (byte)Values.GetInt(44), (byte)Values.GetInt(45));
            case 17:
                return ColorHelper.RgbValuesToColor((byte)Values.GetInt(32), (byte)Values.GetInt(46), (byte)Values.GetInt(47));
            case 18:
                return ColorHelper.RgbValuesToColor((byte)Values.GetInt(48), (byte)Values.GetInt(49), (byte)Values.GetInt(50));
            case 19:
                return ColorHelper.RgbValuesToColor((byte)Values.GetInt(51), (byte)Values.GetInt(52), (byte)Values.GetInt(3));
            case 20:
                return ColorHelper.RgbValuesToColor((byte)Values.GetInt(53), (byte)Values.GetInt(15), (byte)Values.GetInt(54));
            case 21:
                return ColorHelper.RgbValuesToColor((byte)Values.GetInt(55), (byte)Values.GetInt(56), (byte)Values.GetInt(57));
            case 22:
                return ColorHelper.RgbValuesToColor((byte)Values.GetInt(58), (byte)Values.GetInt(59), (byte)Values.GetInt(60));
            case 23:
                return ColorHelper.RgbValuesToColor((byte)Values.GetInt(61), (byte)Values.GetInt(62), (byte)Values.GetInt(63));
            case 24:
                return ColorHelper.RgbValuesToColor((byte)Values.GetInt(64), (byte)Values.GetInt(65), (byte)Values.GetInt(66));
            case 25:
                return ColorHelper.RgbValuesToColor((byte)Values.GetInt(67), (byte)Values.GetInt(68), (byte)Values.GetInt(37));
            default:
                throw new ArgumentOutOfRangeException("outlookColor");
        }
    }

    /// <summary>
    /// Gets the group for given activity.
    /// </summary>
    /// <param name="categories">The categories are used to find group that belongs to given activity</param>
    /// <returns>Group named after the first of the categories. Returns default group if group can't be found.</returns>
    public Group GetGroup(string categories)
    {
        // Callers must call SetDefaultGroup first; the importer does so for each calendar before
        // reading its items.
        if (DefaultGroup == null)
        {
            throw new Exception("Default group not found.");
        }

        if (string.IsNullOrEmpty(categories))
        {
            return DefaultGroup;
        }

        // "Red; Project X" yields "Red". The match on DisplayName is exact and case-sensitive, and
        // takes the first list entry. A category group added before the default therefore wins
        // over a default group with the same name.
        string groupCategories = categories.Split(';').First().Trim();
        return this.FirstOrDefault(a => a.DisplayName == groupCategories) ?? DefaultGroup;
    }
}
