/*
 * Holds the groups for the Outlook import: one entry per colour category plus one replaceable
 * default group, which GetGroup returns when an event's category text is empty or matches nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Oblatix.CyveTor.Plugins.Groups;
using Oblatix.CyveTor.Shared.Helpers;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookGroups : List<Group>
    {
        private Group _defaultGroup;

        public Group DefaultGroup
        {
            get { return _defaultGroup; }
        }

        public void SetDefaultGroup(Group defaultGroup)
        {
            // Removes the old default before adding the new one, so the list holds at most one
            // default at a time.
            if (Contains(_defaultGroup))
                Remove(_defaultGroup);
            _defaultGroup = defaultGroup;
            Add(_defaultGroup);
        }

        /// <summary>
        /// Table lookup from Outlook's category colour index to an RGB colour; any index outside 0
        /// to 25 throws ArgumentOutOfRangeException.
        /// </summary>
        public static int MapOutlookColorToColor(int outlookColor)
        {
            switch (outlookColor)
            {
                case 0: return ColorHelper.RgbValuesToColor(255, 255, 255);
                case 1: return ColorHelper.RgbValuesToColor(255, 128, 128);
                case 2: return ColorHelper.RgbValuesToColor(255, 255, 128);
                case 3: return ColorHelper.RgbValuesToColor(128, 255, 128);
                case 4: return ColorHelper.RgbValuesToColor(0, 255, 128);
                case 5: return ColorHelper.RgbValuesToColor(128, 255, 255);
                case 6: return ColorHelper.RgbValuesToColor(0, 128, 192);
                case 7: return ColorHelper.RgbValuesToColor(128, 128, 255);
                case 8: return ColorHelper.RgbValuesToColor(192, 128, 255);
                case 9: return ColorHelper.RgbValuesToColor(255, 0, 255);
                case 10: return ColorHelper.RgbValuesToColor(192, 192, 192);
                case 11: return ColorHelper.RgbValuesToColor(128, 64, 64);
                case 12: return ColorHelper.RgbValuesToColor(255, 128, 64);
                case 13: return ColorHelper.RgbValuesToColor(128, 128, 0);
                case 14: return ColorHelper.RgbValuesToColor(0, 128, 0);
                case 15: return ColorHelper.RgbValuesToColor(0, 128, 128);
                case 16: return ColorHelper.RgbValuesToColor(0, 0, 255);
                case 17: return ColorHelper.RgbValuesToColor(0, 64, 128);
                case 18: return ColorHelper.RgbValuesToColor(128, 0, 255);
                case 19: return ColorHelper.RgbValuesToColor(64, 0, 0);
                case 20: return ColorHelper.RgbValuesToColor(128, 64, 0);
                case 21: return ColorHelper.RgbValuesToColor(64, 64, 0);
                case 22: return ColorHelper.RgbValuesToColor(0, 64, 0);
                case 23: return ColorHelper.RgbValuesToColor(0, 64, 64);
                case 24: return ColorHelper.RgbValuesToColor(0, 0, 64);
                case 25: return ColorHelper.RgbValuesToColor(64, 0, 128);
                default: throw new ArgumentOutOfRangeException("outlookColor");
            }
        }

        public Group GetGroup(string categories)
        {
            // SetDefaultGroup must be called first, since every fallback below returns
            // DefaultGroup.
            if (DefaultGroup == null) throw new Exception("Default group is not defined.");

            if (string.IsNullOrEmpty(categories))
                return DefaultGroup;
            // Only the first category counts: "Work; Travel" gives "Work".
            var category = categories.Split(';').First().Trim();
            // The comparison is exact and case-sensitive, so "work" does not match a group named
            // "Work" and falls back to the default group.
            var outlookGroup = this.FirstOrDefault(g => g.DisplayName == category) ?? DefaultGroup;
            return outlookGroup;
        }
    }
}
