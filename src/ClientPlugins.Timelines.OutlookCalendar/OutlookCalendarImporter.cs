/*
 * Reads appointments from one or more Outlook calendars through late-bound COM and turns them into
 * Activity objects, and lists the calendar folders a user can choose from. GetEvents attaches to a
 * running Outlook or starts one, then builds category groups from the session. For each calendar
 * it then finds the items that overlap from..to, filters them again, clips them to the range and
 * assigns each one a group. GetAllCalendarFolders starts Outlook and passes the default store's
 * top-level folder collection to LoadFoldersRecursive, which collects appointment folders under
 * slash-joined path names. Each COM object is reached through InvokeMember reflection and released
 * with Marshal.ReleaseComObject after use.
 */
using System.Collections;
using System.Collections.Generic;
using Oblatix.CyveTor.Common;
using Oblatix.CyveTor.Common.Win32.COM;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Groups;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport;
using System.IO;
using System.Runtime.InteropServices;

using System;
using System.Reflection;
using Oblatix.CyveTor.Shared.DayStartShifting;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public static class OutlookCalendarImporter
    {
        /// <summary>
        /// Returns activities grouped by calendar, in the order of outlookCalendars and then by
        /// item start within each calendar. The getNewGroup and getNewActivity factories supply
        /// blank objects that are filled in here.
        /// </summary>
        public static Activity[] GetEvents(List<OutlookCalendar> outlookCalendars, bool useCategories, Func<Group> getNewGroup, Func<Activity> getNewActivity, DateTime from, DateTime to, TimeSpan dayStartShift)
        {
            object outlook = null;
            try
            {
                try
                {
                    try
                    {
                        // Attaching to an Outlook that is already running comes first; a new
                        // instance is only created if that fails with a COMException.
                        outlook = MarshalEx.GetActiveObject("Outlook.Application");
                    }
                    catch (FileNotFoundException ex)
                    {
                        // Only a FileNotFoundException carrying this exact HRESULT text is logged
                        // and retried once; any other one is rethrown. A COMException from the
                        // retry is still caught by the outer handler, because the retry sits
                        // inside that try.
                        if (!ex.Message.Contains("(Exception from HRESULT: 0x800401E3 (MK_E_UNAVAILABLE))")) throw;
                        ApplicationLog.WriteError(ex);
                        outlook = MarshalEx.GetActiveObject("Outlook.Application");
                    }
                }
                catch (COMException ex)
                {
                    ApplicationLog.WriteError(ex);
                    // Fallback that creates a fresh Outlook instance from its ProgID.
                    var type = Type.GetTypeFromProgID("Outlook.Application");
                    outlook = Activator.CreateInstance(type);
                }
                // The session object is the root for the folder lookups and for the category list
                // below.
                var session = outlook.GetType().InvokeMember("Session", BindingFlags.GetProperty, null, outlook, Array.Empty<object>());
                var activities = new List<Activity>();
                var outlookGroups = new OutlookGroups();

                var outlookCalendarFolder = session.GetType().InvokeMember("GetDefaultFolder", BindingFlags.InvokeMethod, null, session, new object[] { 9 });
                try
                {
                    // Categories are read from the session and shared by all calendars; a COM
                    // error here only means no category groups are created, and events then fall
                    // back to each calendar's default group.
                    var categoriesFound = ((IEnumerable) session.GetType().InvokeMember("Categories", BindingFlags.GetProperty, null, session, Array.Empty<object>()));

                    foreach (var objCategory in categoriesFound)
                    {
                        var group = getNewGroup();
                        group.DisplayName = objCategory.GetType().InvokeMember("Name", BindingFlags.GetProperty, null, objCategory, Array.Empty<object>()).ToString();
                        group.DisplayKey = group.DisplayName;
                        // Outlook's integer colour is converted by the mapping table, which
                        // accepts only 0 to 25.
                        group.Color = OutlookGroups.MapOutlookColorToColor((int) objCategory.GetType().InvokeMember("Color", BindingFlags.GetProperty, null, objCategory, Array.Empty<object>()));
                        // The category name is used as the display name, the key and the SourceId;
                        // GetGroup later matches events to groups on DisplayName.
                        group.SourceId = group.DisplayName;

                        outlookGroups.Add(group);
                    }
                    Marshal.ReleaseComObject(categoriesFound);
                }
                catch (COMException)
                {
                    // There are no color categories
                }

                // Restriction for Find: the items that overlap from..to. The loop below filters
                // again, so this only narrows candidates.
                var dateTimeString = "[Start] <= '" + to.ToString("yyyy-MM-dd HH:mm") + "' AND [End] >= '" + from.ToString("yyyy-MM-dd HH:mm") + '\'';

                foreach (var outlookCalendar in outlookCalendars)
                {
                    // A calendar with no stored id uses the default folder for constant 9, the
                    // same call as the one above; otherwise the folder is looked up by its stored
                    // entry id.
                    var folder = outlookCalendar.OutlookCalendarId == null
                        ? session.GetType().InvokeMember("GetDefaultFolder", BindingFlags.InvokeMethod, null, session, new object[] { 9 })
                        : session.GetType().InvokeMember("GetFolderFromID", BindingFlags.InvokeMethod, null, session, new object[] { outlookCalendar.OutlookCalendarId });

                    object outlookItems = folder.GetType().InvokeMember("Items", BindingFlags.GetProperty, null, folder, null);
                    // IncludeRecurrences is set before Sort and Find, so occurrences of recurring
                    // items are returned too; false in Sort means the items are not sorted
                    // descending.
                    outlookItems.GetType().InvokeMember("IncludeRecurrences", BindingFlags.SetProperty, null, outlookItems, new object[] { true });
                    outlookItems.GetType().InvokeMember("Sort", BindingFlags.InvokeMethod, null, outlookItems, new object[] { "[Start]", false });

                    // Find returns the first matching item or null. The loop then advances with
                    // FindNext on the same Items object, so outlookItems must stay alive until the
                    // loop ends.
                    object outlookCalendarEvent = outlookItems.GetType().InvokeMember("Find", BindingFlags.InvokeMethod, null, outlookItems, new object[] { dateTimeString });

                    // Fresh for each calendar, so the same subject in two calendars produces two
                    // separate groups.
                    var groupsByName = new Dictionary<string, Group>();

                    // Get default group
                    var outlookDefaultGroup = getNewGroup();
                    outlookDefaultGroup.DisplayName = outlookCalendar.Name;
                    outlookDefaultGroup.DisplayKey = outlookDefaultGroup.DisplayName;
                    outlookDefaultGroup.Color = outlookCalendar.Color;
                    outlookDefaultGroup.SourceId = outlookCalendar.OutlookCalendarId;
                    // Replaces the previous calendar's default in outlookGroups, so uncategorised
                    // events fall back to this calendar's group.
                    outlookGroups.SetDefaultGroup(outlookDefaultGroup);

                    while (outlookCalendarEvent != null)
                    {
                        var eventStartDateTime = (DateTime) outlookCalendarEvent.GetType().InvokeMember("Start", BindingFlags.GetProperty, null, outlookCalendarEvent, null);
                        var eventEndDateTime = (DateTime) outlookCalendarEvent.GetType().InvokeMember("End", BindingFlags.GetProperty, null, outlookCalendarEvent, null);
                        var eventIsAllDay = (bool) outlookCalendarEvent.GetType().InvokeMember("AllDayEvent", BindingFlags.GetProperty, null, outlookCalendarEvent, null);

                        // A timed event is kept only if it overlaps from..to and starts strictly
                        // before it ends, so a zero-length event is dropped. An all-day event is
                        // kept only if its converted start is not later than the range's start
                        // date under dayStartShift.
                        if ((!eventIsAllDay && (eventStartDateTime > to || eventEndDateTime < from || eventStartDateTime >= eventEndDateTime)) || (eventIsAllDay && eventStartDateTime.FromUnshiftedDateTime() > from.AsStartDate(dayStartShift)))
                        {
                            // Event outside range, do not import it
                        }
                        else
                        {
                            var subject = outlookCalendarEvent.GetType().InvokeMember("Subject", BindingFlags.GetProperty, null, outlookCalendarEvent, null).ToString();
                            var location = outlookCalendarEvent.GetType().InvokeMember("Location", BindingFlags.GetProperty, null, outlookCalendarEvent, null).ToString();
                            var description = outlookCalendarEvent.GetType().InvokeMember("Body", BindingFlags.GetProperty, null, outlookCalendarEvent, null).ToString();
                            var entryId = outlookCalendarEvent.GetType().InvokeMember("EntryID", BindingFlags.GetProperty, null, outlookCalendarEvent, null).ToString();

                            var outlookActivity = getNewActivity();
                            outlookActivity.SourceId = entryId;

                            // A subject of "Standup" with location "Room 4" gives "Standup (Room
                            // 4)"; an empty location leaves just "Standup".
                            outlookActivity.DisplayName = subject + (string.IsNullOrEmpty(location) ? "" : $" ({location})");

                            var categories = outlookCalendarEvent.GetType().InvokeMember("Categories", BindingFlags.GetProperty, null, outlookCalendarEvent, null).ToString();
                            // With categories on, the group comes from the shared list built
                            // above; otherwise each distinct subject becomes its own group.
                            if (useCategories)
                                outlookActivity.Group = outlookGroups.GetGroup(categories);
                            else
                            {
                                var groupName = subject;
                                // Keys are lower-cased, so "Standup" and "standup" share one
                                // group. The group takes the spelling that appeared first, and its
                                // colour is derived from that name.
                                if (!groupsByName.ContainsKey(groupName.ToLower()))
                                {
                                    var outlookGroup = getNewGroup();
                                    outlookGroup.DisplayName = groupName;
                                    outlookGroup.DisplayKey = outlookGroup.DisplayName;
                                    outlookGroup.Color = RandomColorGenerator.GetRandomColor(groupName);
                                    outlookGroup.SourceId = groupName;

                                    groupsByName.Add(groupName.ToLower(), outlookGroup);
                                }
                                outlookActivity.Group = groupsByName[groupName.ToLower()];
                            }

                            // With location "Room 4" and body "Agenda", the text is "Room 4", a
                            // newline, then "Agenda". If either is empty, the other one is used
                            // alone.
                            outlookActivity.TooltipDescription = string.IsNullOrEmpty(location) || string.IsNullOrEmpty(description)
                                ? string.IsNullOrEmpty(location) ? description : location
                                : $"{location}{Environment.NewLine}{description}";
                            // Built from the combined text before the next line overwrites
                            // TooltipDescription; swapping the two lines would feed the formatted
                            // tooltip into the details.
                            outlookActivity.DetailsDescription = outlookActivity.DisplayName.GetPluginDetailsDescription(outlookActivity.TooltipDescription);
                            outlookActivity.TooltipDescription = outlookActivity.DisplayName.GetPluginTooltipDescription(outlookActivity.TooltipDescription);

                            if (eventIsAllDay)
                            {
                                // An all-day event covers the whole requested range and is marked
                                // inactive instead of being clipped.
                                outlookActivity.StartTime = from;
                                outlookActivity.EndTime = to;
                                outlookActivity.IsActive = false;
                            }
                            else
                            {
                                // The event is clipped to the range: with from 09:00, to 17:00 and
                                // an event from 08:00 to 10:00, the activity runs from 09:00 to
                                // 10:00.
                                outlookActivity.StartTime = from > eventStartDateTime ? from : eventStartDateTime;
                                outlookActivity.EndTime = to < eventEndDateTime ? to : eventEndDateTime;
                            }
                            activities.Add(outlookActivity);
                        }

                        // Each item is released before FindNext fetches the next one, so only one
                        // item is held at a time.
                        Marshal.ReleaseComObject(outlookCalendarEvent);
                        outlookCalendarEvent = outlookItems.GetType().InvokeMember("FindNext", BindingFlags.InvokeMethod, null, outlookItems, Array.Empty<object>());
                    }
                    // Release
                    Marshal.ReleaseComObject(outlookItems);
                    Marshal.ReleaseComObject(folder);
                }
                // Release
                Marshal.ReleaseComObject(outlookCalendarFolder);
                Marshal.ReleaseComObject(session);
                return activities.ToArray();
            }
            finally
            {
                // Runs on both success and exception, so the application object is released either
                // way.
                if (outlook != null)
                    Marshal.ReleaseComObject(outlook);
            }
        }

        /// <summary>
        /// Always creates an Outlook instance, unlike GetEvents, and walks only the default store,
        /// starting from the children of its root folder.
        /// </summary>
        public static List<OutlookCalendarFolder> GetAllCalendarFolders()
        {
            object outlook = null;

            try
            {
                Type type = Type.GetTypeFromProgID("Outlook.Application");
                // GetTypeFromProgID returns null when the ProgID is not registered, and that case
                // is turned into a readable error.
                if (type == null)
                    throw new InvalidOperationException("Microsoft Outlook is not installed.");

                outlook = Activator.CreateInstance(type);

                var session = outlook.GetType().InvokeMember("Session", BindingFlags.GetProperty, null, outlook, Array.Empty<object>());
                
                var defaultStore = session.GetType().InvokeMember("DefaultStore", BindingFlags.GetProperty, null, session, Array.Empty<object>());
                var rootFolder = defaultStore.GetType().InvokeMember("GetRootFolder", BindingFlags.InvokeMethod, null, defaultStore, Array.Empty<object>());
                var rootFolderFolders = rootFolder.GetType().InvokeMember("Folders", BindingFlags.GetProperty, null, rootFolder, Array.Empty<object>());
                
                var result = new List<OutlookCalendarFolder>();
                
                // An empty parent name makes the top-level folders appear under their bare names.
                LoadFoldersRecursive(result, "", rootFolderFolders);
                
                Marshal.ReleaseComObject(session);
                Marshal.ReleaseComObject(rootFolderFolders);
                Marshal.ReleaseComObject(rootFolder);
                Marshal.ReleaseComObject(defaultStore);

                return result;
            }
            finally
            {
                if (outlook != null)
                    Marshal.ReleaseComObject(outlook);
            }
        }

        /// <summary>
        /// Appends every appointment folder found under outlookFolders to folders, with names such
        /// as "Calendar/Team". depth counts the levels below the top-level collection.
        /// </summary>
        private static void LoadFoldersRecursive(List<OutlookCalendarFolder> folders, string parentName, object outlookFolders, int depth = 0)
        {
            var folder = outlookFolders.GetType().InvokeMember("GetFirst", BindingFlags.InvokeMethod, null, outlookFolders, null);

            while (folder != null)
            {
                try
                {
                    var type = folder.GetType().InvokeMember("DefaultItemType", BindingFlags.GetProperty, null, folder, Array.Empty<object>());

                    object folderName = folder.GetType().InvokeMember("Name", BindingFlags.GetProperty, null, folder, Array.Empty<object>());

                    if ((int) type == 1) //olAppointmentItem
                    { 
                        var folderId = folder.GetType().InvokeMember("EntryId", BindingFlags.GetProperty, null, folder, Array.Empty<object>());

                        // A nested folder's name is the parent's path, a slash and its own name.
                        folders.Add(new OutlookCalendarFolder()
                        {
                            Name = string.IsNullOrEmpty(parentName) ? folderName.ToString() : parentName + "/" + (folderName == null ? null : folderName.ToString()),
                            Id = folderId.ToString()
                        });
                    }

                    var subFolders = folder.GetType().InvokeMember("Folders", BindingFlags.GetProperty, null, folder, Array.Empty<object>());
                    // Appointment folders are always searched further. Other folders are only
                    // searched at depth 0 or 1: under a top-level mail folder (depth 0), its child
                    // (depth 1) is still searched, but that child's child (depth 2) is not.
                    if ((int) type == 1 || depth <= 1)       
                        LoadFoldersRecursive(folders, string.IsNullOrEmpty(parentName) ? folderName?.ToString() : parentName + "/" + (folderName == null ? null : folderName.ToString()),subFolders, depth + 1);
                    
                    Marshal.ReleaseComObject(subFolders);
                }
                catch(Exception e)
                {
                    // An error on one folder is logged and the walk continues with its next
                    // sibling.
                    ApplicationLog.WriteError(e);
                }
                finally
                {
                    // Because this is in finally, the folder is released and the walk advances
                    // even after an error, so one bad folder cannot stop the loop.
                    Marshal.ReleaseComObject(folder);
                    folder = outlookFolders.GetType().InvokeMember("GetNext", BindingFlags.InvokeMethod, null, outlookFolders, null);
                }
            }
        }
    }
}
