/*
 * Reads appointments from the Outlook desktop client through late-bound COM calls and turns them
 * into Activity objects for a time window. It also lists the mail profile's calendar folders so a
 * user can pick from them. GetEvents first attaches to Outlook, or starts it, and loads the
 * Outlook categories into an OutlookGroups list. It then restricts each chosen calendar's items to
 * those overlapping the window and clips each kept appointment to that window. Each activity is
 * grouped either by its first category or by its subject. All COM calls go through the
 * InvokeComMember extension, and each COM object is released with Marshal.ReleaseComObject once it
 * is no longer needed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Oblatix.CyveTor.Common;
using Oblatix.CyveTor.Common.Win32.COM;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Groups;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.DayStartShifting;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport;

namespace ClientPlugins.Timelines.OutlookCalendar;

public static class OutlookCalendarImporter
{
    /// <summary>
    /// Returns one activity per qualifying appointment across all given calendars, in folder order.
    /// A calendar whose OutlookCalendarId is null is read from the default folder; any other
    /// calendar is opened by its entry ID through the session.
    /// </summary>
    public static Activity[] GetEvents(List<OutlookCalendar> outlookCalendars, bool useCategories, Func<Group> getNewGroup, Func<Activity> getNewActivity, DateTime from, DateTime to, TimeSpan dayStartShift)
    {
        object outlook = null;
        Activity[] result;
        try
        {
            try
            {
                try
                {
                    // The first attempt attaches to a running instance. A FileNotFoundException
                    // that mentions OLMAPI32.DLL is logged and the attach is retried once; any
                    // other FileNotFoundException propagates. A COMException from either attempt
                    // falls through to creating a new Outlook instance.
                    outlook = MarshalEx.GetActiveObject("Outlook.Application");
                }
                catch (FileNotFoundException ex)
                {
                    if (!ex.Message.Contains("OLMAPI32.DLL"))
                    {
                        throw;
                    }
                    ApplicationLog.WriteError(ex);
                    outlook = MarshalEx.GetActiveObject("Outlook.Application");
                }
            }
            catch (COMException ex2)
            {
                ApplicationLog.WriteError(ex2);
                outlook = Activator.CreateInstance(Type.GetTypeFromProgID("Outlook.Application"));
            }

            // The session is kept for GetFolderFromID below, while the MAPI namespace serves
            // categories and the default folder.
            object session = outlook.InvokeComMember("Session", System.Reflection.BindingFlags.GetProperty);
            List<Activity> list = new List<Activity>();
            // Holds one group per Outlook category, plus whichever calendar default group is
            // current.
            OutlookGroups outlookGroups = new OutlookGroups();

            object mapiNamespace = outlook.InvokeComMember("GetNamespace", System.Reflection.BindingFlags.InvokeMethod, "MAPI");
            try
            {
                // A COMException anywhere in this block is swallowed, so the import continues with
                // whatever category groups were added before the failure.
                IEnumerable categories = (IEnumerable)mapiNamespace.InvokeComMember("Categories", System.Reflection.BindingFlags.GetProperty);
                IEnumerator enumerator = categories.GetEnumerator();
                try
                {
                    while (enumerator.MoveNext())
                    {
                        object category = enumerator.Current;
                        Group group = getNewGroup();
                        group.DisplayName = category.InvokeComMember("Name", System.Reflection.BindingFlags.GetProperty).ToString();
                        group.DisplayKey = group.DisplayName;
                        // A color outside 0–25 makes the mapper throw ArgumentOutOfRangeException,
                        // which is not caught here and aborts the import.
                        group.Color = OutlookGroups.MapOutlookColorToColor((int)category.InvokeComMember("Color", System.Reflection.BindingFlags.GetProperty));
                        group.SourceId = group.DisplayName;
                        outlookGroups.Add(group);
                    }
                }
                finally
                {
                    (enumerator as IDisposable)
                    ?.Dispose();
                }

                Marshal.ReleaseComObject(categories);
            }
            catch (COMException)
            {
            }

            // Keeps items that start no later than `to` and end no earlier than `from`. For a
            // window of 09:00–17:00, an 08:00–10:00 meeting matches and an 18:00 meeting does not.
            // Dates are formatted with the current culture's "G" pattern.
            string filter = ("[Start] <= '" + to.ToString("G") + "'") + " AND [End] >= '" + from.ToString("G") + "'";
            foreach (OutlookCalendar outlookCalendar in outlookCalendars)
            {
                object folder;
                if (outlookCalendar.OutlookCalendarId == null)
                {
                    // The fixed argument 9 selects which default folder GetDefaultFolder returns.
                    folder = mapiNamespace.InvokeComMember("GetDefaultFolder", System.Reflection.BindingFlags.InvokeMethod, 9);
                }
                else
                {
                    folder = session.InvokeComMember("GetFolderFromID", System.Reflection.BindingFlags.InvokeMethod, outlookCalendar.OutlookCalendarId);
                }

                object items = folder.InvokeComMember("Items", System.Reflection.BindingFlags.InvokeMethod, null);
                Group defaultGroup = getNewGroup();
                defaultGroup.Color = outlookCalendar.Color;
                defaultGroup.DisplayName = outlookCalendar.Name;
                defaultGroup.DisplayKey = defaultGroup.DisplayName;
                defaultGroup.SourceId = outlookCalendar.OutlookCalendarId;
                // Replaces the previous calendar's default group, so unmatched categories fall
                // back to this calendar's group. Activities already built keep the group object
                // they were given.
                outlookGroups.SetDefaultGroup(defaultGroup);
                items.InvokeComMember(Resources.GetString(16189), System.Reflection.BindingFlags.InvokeMethod, Resources.GetString(16184), false);
                // Set before Restrict is called, so the filtered collection yields individual
                // occurrences of recurring appointments.
                items.InvokeComMember("IncludeRecurrences", System.Reflection.BindingFlags.SetProperty, true);
                object restrictedItems = items.InvokeComMember("Restrict", System.Reflection.BindingFlags.InvokeMethod, filter);
                // Created per calendar and keyed by the lower-cased subject. "Standup" and
                // "standup" therefore share one group, named with whichever casing appeared first,
                // while the same subject in another calendar gets a separate group.
                Dictionary<string, Group> groupsBySubject = new Dictionary<string, Group>();
                // Walks the restricted collection with GetFirst/GetNext until Outlook returns
                // null.
                for (object item = restrictedItems.InvokeComMember("GetFirst", System.Reflection.BindingFlags.InvokeMethod, null); item != null; item = restrictedItems.InvokeComMember("GetNext", System.Reflection.BindingFlags.InvokeMethod, null))
                {
                    DateTime start = (DateTime)item.InvokeComMember("Start", System.Reflection.BindingFlags.GetProperty, null);
                    DateTime end = (DateTime)item.InvokeComMember("End", System.Reflection.BindingFlags.GetProperty, null);
                    bool isAllDayEvent = (bool)item.InvokeComMember("AllDayEvent", System.Reflection.BindingFlags.GetProperty, null);
                    // A timed item must overlap the window and have a positive length, so
                    // zero-length items are dropped. An all-day item is kept only when its
                    // unshifted start falls on or before the shifted start date of `from`.
                    if ((!isAllDayEvent && start <= to && end >= from && start < end)
                        || (isAllDayEvent && DateTimeHelper.FromUnshiftedDateTime(start) <= from.AsStartDate(dayStartShift)))
                    {
                        string subject = item.InvokeComMember("Subject", System.Reflection.BindingFlags.GetProperty, null).ToString();
                        string summary = item.InvokeComMember(Resources.GetString(16210), System.Reflection.BindingFlags.GetProperty, null).ToString();
                        string location = item.InvokeComMember("Location", System.Reflection.BindingFlags.GetProperty, null).ToString();
                        string entryId = item.InvokeComMember("EntryID", System.Reflection.BindingFlags.GetProperty, null).ToString();
                        string body = item.InvokeComMember("Body", System.Reflection.BindingFlags.GetProperty, null).ToString();
                        Activity activity = getNewActivity();
                        activity.SourceId = entryId;

                        // For example, subject "Review" with location "Room 4" gives "Review (Room
                        // 4)"; an empty location gives just "Review".
                        activity.DisplayName = string.Concat(subject, string.IsNullOrEmpty(location) ? "" : " (" + location + ")");
                        string itemCategories = item.InvokeComMember("Categories", System.Reflection.BindingFlags.GetProperty, null).ToString();
                        if (useCategories)
                        {
                            // Requires the default group to be set, which happened above for this
                            // calendar.
                            activity.Group = outlookGroups.GetGroup(itemCategories);
                        }
                        else
                        {
                            string key = subject;
                            if (!groupsBySubject.ContainsKey(key.ToLower()))
                            {
                                Group subjectGroup = getNewGroup();
                                subjectGroup.DisplayName = key;
                                subjectGroup.DisplayKey = subjectGroup.DisplayName;
                                subjectGroup.Color = RandomColorGenerator.GetRandomColor(key);
                                subjectGroup.SourceId = key;
                                groupsBySubject.Add(key.ToLower(), subjectGroup);
                            }

                            activity.Group = groupsBySubject[key.ToLower()];
                        }

                        // Both parts present gives "Subject: " + summary, a newline, then the
                        // body. Only a summary gives "Subject: " + summary. Only a body gives the
                        // body. Neither gives an empty string.
                        string tooltip = (!string.IsNullOrEmpty(summary) || !string.IsNullOrEmpty(body))
                            ? (!string.IsNullOrEmpty(summary)
                                ? (!string.IsNullOrEmpty(body) ? ("Subject: " + summary + Environment.NewLine + body) : ("Subject: " + summary))
                                : body)
                            : "";
                        activity.TooltipDescription = tooltip;
                        string description = tooltip;
                        // Both descriptions are rebuilt from the display name and the composed
                        // text, and the second call overwrites the tooltip assigned just above.
                        activity.DetailsDescription = activity.DisplayName.GetPluginDetailsDescription(description);
                        activity.TooltipDescription = activity.DisplayName.GetPluginTooltipDescription(description);
                        if (isAllDayEvent)
                        {
                            // All-day items cover the whole requested window and are marked
                            // inactive.
                            activity.StartTime = from;
                            activity.EndTime = to;
                            activity.IsActive = false;
                        }
                        else
                        {
                            // Clips the item to the window. For a 09:00–17:00 window, a
                            // 16:00–18:00 meeting becomes 16:00–17:00.
                            activity.StartTime = ((from > start) ? from : start);
                            activity.EndTime = ((to < end) ? to : end);
                        }

                        list.Add(activity);
                    }

                    // Releases every visited item, kept or not, before GetNext fetches the
                    // following one.
                    Marshal.ReleaseComObject(item);
                }

                Marshal.ReleaseComObject(restrictedItems);
                Marshal.ReleaseComObject(items);
                Marshal.ReleaseComObject(folder);
            }

            Marshal.ReleaseComObject(mapiNamespace);
            Marshal.ReleaseComObject(session);
            result = list.ToArray();
        }
        finally
        {
            // Runs even when the import throws, so the Outlook application reference is released
            // on failure too.
            if (outlook != null)
            {
                Marshal.ReleaseComObject(outlook);
            }
        }

        return result;
    }

    /// <summary>
    /// Always creates an Outlook instance rather than attaching to a running one. It then walks the
    /// top-level folders of the session starting at depth 1, and returns calendar folders with
    /// their display paths and entry IDs.
    /// </summary>
    public static List<OutlookCalendarFolder> GetAllCalendarFolders()
    {
        object outlook = null;
        List<OutlookCalendarFolder> result;
        try
        {
            outlook = Activator.CreateInstance(Type.GetTypeFromProgID("Outlook.Application"));
            object session = outlook.InvokeComMember(Resources.GetString(14679), System.Reflection.BindingFlags.GetProperty);
            object folders = session.InvokeComMember("Folders", System.Reflection.BindingFlags.GetProperty);
            List<OutlookCalendarFolder> list = new List<OutlookCalendarFolder>();
            ParseOutlookFolders(list, "", folders, 1);
            Marshal.ReleaseComObject(session);
            Marshal.ReleaseComObject(folders);
            result = list;
        }
        finally
        {
            if (outlook != null)
            {
                Marshal.ReleaseComObject(outlook);
            }
        }

        return result;
    }

    /// <summary>
    /// Adds every folder whose DefaultItemType is 1, naming it by its path, such as "Mailbox &gt;
    /// Calendar &gt; Team". Recursion continues into such folders at any depth and into other
    /// folders only while depth is at most 2. A folder of another type at depth 3 is therefore not
    /// searched. Each folder's failure is logged and skipped.
    /// </summary>
    private static void ParseOutlookFolders(List<OutlookCalendarFolder> allFolders, string path, object folders, int depth)
    {
        object folder = folders.InvokeComMember("GetFirst", System.Reflection.BindingFlags.InvokeMethod, null);

        while (folder != null)
        {
            try
            {
                object itemType = folder.InvokeComMember("DefaultItemType", System.Reflection.BindingFlags.GetProperty);
                object name = folder.InvokeComMember("Name", System.Reflection.BindingFlags.GetProperty);
                if ((int)itemType == 1)
                {
                    object entryId = folder.InvokeComMember("EntryID", System.Reflection.BindingFlags.GetProperty);
                    allFolders.Add(
                        new OutlookCalendarFolder
                        {
                            Name = string.IsNullOrEmpty(path) ? name.ToString() : (path + " > " + (name != null ? name.ToString() : null)),
                            Id = entryId.ToString()
                        });
                }

                object subFolders = folder.InvokeComMember("Folders", System.Reflection.BindingFlags.GetProperty);
                if ((int)itemType == 1 || depth <= 2)
                {
                    // The child path is built the same way as the entry name, so nested folders
                    // read "Parent > Child".
                    ParseOutlookFolders(allFolders, string.IsNullOrEmpty(path) ? name.ToString() : (path + " > " + (name != null ? name.ToString() : null)), subFolders, depth + 1);
                }

                Marshal.ReleaseComObject(subFolders);
            }
            catch (Exception exception)
            {
                ApplicationLog.WriteError(exception);
            }
            finally
            {
                Marshal.ReleaseComObject(folder);
                // Advancing inside finally keeps the loop moving to the next sibling even after a
                // logged exception.
                folder = folders.InvokeComMember("GetNext", System.Reflection.BindingFlags.InvokeMethod, null);
            }
        }
    }

    /// <summary>
    /// Calls a member by name on the object's runtime type with the default binder. A lone null
    /// argument, as passed at many call sites, binds as a null params array, which InvokeMember
    /// treats as no arguments.
    /// </summary>
    private static object InvokeComMember(this object target, string memberName, System.Reflection.BindingFlags bindingFlags, params object[] arguments)
    {
        return target.GetType().InvokeMember(memberName, bindingFlags, null, target, arguments);
    }
}
