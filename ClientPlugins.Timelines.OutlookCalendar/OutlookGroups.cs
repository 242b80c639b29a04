/*
 * Keeps the groups used to assign calendar items, one per category plus a replaceable default
 * group, and maps category colour indexes to colours. The importer fills the list with category
 * groups, calls SetDefaultGroup once per calendar, then calls GetGroup with each item's category
 * string. GetGroup throws until a default has been set.
 */
using Finkit.ManicTime.Plugins.Groups;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookGroups : List<Group>
    {
        /// <summary>
        /// Null until SetDefaultGroup is first called, and GetGroup refuses to run in that state.
        /// </summary>
        private Group defaultGroup = null;

        public Group DefaultGroup 
        {
            get 
            {
                return this.defaultGroup;
            }
        
        }

        /// <summary>
        /// Removes the previous default from the list and appends the new one at the end, so
        /// category groups keep their place while the fallback changes. On the first call the old
        /// value is null.
        /// </summary>
        public void SetDefaultGroup(Group defaultGroup)
        {
            if (this.Contains(this.defaultGroup))
            {
                this.Remove(this.defaultGroup);
            }
            this.defaultGroup = defaultGroup;
            this.Add(this.defaultGroup);
        }

        /// <summary>
        /// Maps a category colour index from 0 to 25 to a fixed RGB colour through ColorHelper. Any
        /// other value throws ArgumentOutOfRangeException, which the importer catches.
        /// </summary>
        public static int MapOutlookColorToColor(int outlookColor)
        {
            switch (outlookColor)
            {
                case 0: 
                    return Finkit.ManicTime.Shared.Helpers.ColorHelper.RgbValuesToColor(252, 41, 191);
                case 1:
                    return Finkit.ManicTime.Shared.Helpers.ColorHelper.RgbValuesToColor(255, 127, 39);
                case 2:
                    return Finkit.ManicTime.Shared.Helpers.ColorHelper.RgbValuesToColor(210, 105, 30);
                case 3:
                    return Finkit.ManicTime.Shared.Helpers.ColorHelper.RgbValuesToColor(0, 201, 87);
                case 4:
                    return Finkit.ManicTime.Shared.Helpers.ColorHelper.RgbValuesToColor(255, 215, 0);
                case 5:
                    return Finkit.ManicTime.Shared.Helpers.ColorHelper.RgbValuesToColor(56, 142, 60);
                case 6:
                    return Finkit.ManicTime.Shared.Helpers.ColorHelper.RgbValuesToColor(43, 189, 208);
                case 7:
                    return Finkit.ManicTime.Shared.Helpers.ColorHelper.RgbValuesToColor(56, 147, 255);
                case 8:
                    return Finkit.ManicTime.Shared.Helpers.ColorHelper.RgbValuesToColor(0, 0, 205);
                case 9:
                    return Finkit.ManicTime.Shared.Helpers.ColorHelper.RgbValuesToColor(128, 0, 128);
                case 10:
                    return Finkit.ManicTime.Shared.Helpers.ColorHelper.RgbValuesToColor(106, 89, 206);
                case 11:
                    return Finkit.ManicTime.Shared.Helpers.ColorHelper.RgbValuesToColor(106, 168, 79);
                case 12:
                    return Finkit.ManicTime.Shared.Helpers.ColorHelper.RgbValuesToColor(224, 102, 102);
                case 13:
                    return Finkit.ManicTime.Shared.Helpers.ColorHelper.RgbValuesToColor(105, 105, 105);
                case 14:
                    return Finkit.ManicTime.Shared.Helpers.ColorHelper.RgbValuesToColor(169, 169, 169);
                case 15:
                    return Finkit.ManicTime.Shared.Helpers.ColorHelper.RgbValuesToColor(211, 211, 211);
                case 16:
                    return Finkit.ManicTime.Shared.Helpers.ColorHelper.RgbValuesToColor(177, 179, 183);
                case 17:
                    return Finkit.ManicTime.Shared.Helpers.ColorHelper.RgbValuesToColor(210, 180, 222);
                case 18:
                    return Finkit.ManicTime.Shared.Helpers.ColorHelper.RgbValuesToColor(244, 196, 48);
                case 19:
                    return Finkit.ManicTime.Shared.Helpers.ColorHelper.RgbValuesToColor(188, 143, 143);
                case 20:
                    return Finkit.ManicTime.Shared.Helpers.ColorHelper.RgbValuesToColor(255, 140, 0);
                case 21:
                    return Finkit.ManicTime.Shared.Helpers.ColorHelper.RgbValuesToColor(255, 160, 122);
                case 22:
                    return Finkit.ManicTime.Shared.Helpers.ColorHelper.RgbValuesToColor(186, 85, 211);
                case 23:
                    return Finkit.ManicTime.Shared.Helpers.ColorHelper.RgbValuesToColor(240, 230, 140);
                case 24:
                    return Finkit.ManicTime.Shared.Helpers.ColorHelper.RgbValuesToColor(144, 238, 144);
                case 25:
                    return Finkit.ManicTime.Shared.Helpers.ColorHelper.RgbValuesToColor(224, 255, 255);
                default:
                    throw new ArgumentOutOfRangeException("outlookColor");
            }
        }

        /// <summary>
        /// Returns the group for an item's semicolon-separated category string. Only the first
        /// entry, trimmed, is matched case-sensitively against the DisplayName of the groups in the
        /// list, including the default group itself. For example, "Red; Blue" looks up "Red", while
        /// an empty string, or a name with no matching group, yields the default.
        /// </summary>
        public Group GetGroup(string categories)
        {
            if (this.DefaultGroup == null)
            {
                throw new Exception("Default group is not set!");
            }
            if (string.IsNullOrEmpty(categories))
            {
                return this.DefaultGroup;
            }
            else
            {
                // With StringSplitOptions.None, a leading ';' gives an empty first entry, which
                // only matches a group whose name is empty.
                var categoryName = categories.Split(new Char[] {';'}, StringSplitOptions.None).First().Trim();
                var result = this.FirstOrDefault(c => c.DisplayName == categoryName);
                if (result == null) 
                {
                    result = this.DefaultGroup;
                }
                return result;
            }
        }
    }
}
