/*
 * Persists which items are collapsed as an id array in user settings: SetCollapsedItem rewrites
 * and saves the array, then raises ItemCollapsedStateChanged, and IsCollapsedItem reads it back.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EmailParserFrontendApp.InternalServices
{
    public static class CollapsedFiltersAndFieldsLists
    {
        /// <summary>
        /// Replaces a null array with an empty one before any read or write.
        /// </summary>
        static CollapsedFiltersAndFieldsLists() { if (Properties.Settings.Default.CollapsedItemIds == null) { Properties.Settings.Default.CollapsedItemIds = new int[] { }; Properties.Settings.Default.Save(); } }

        public static event EventHandler ItemCollapsedStateChanged;
        public static void SetCollapsedItem(int id, bool is_collapsed)
        {
            try
            {
                // A set makes re-adding or removing an absent id a no-op.
                var settings = new HashSet<int>(Properties.Settings.Default.CollapsedItemIds);
                if (is_collapsed) settings.Add(id); else settings.Remove(id);
                Properties.Settings.Default.CollapsedItemIds = settings.ToArray();
                Properties.Settings.Default.Save();
                // Passes null sender and args, so listeners must re-query IsCollapsedItem.
                ItemCollapsedStateChanged?.Invoke(null, null);
            }
            catch { }
        }
        public static bool IsCollapsedItem(int id)
        {
            // Any failure is reported as not collapsed.
            try
            {
                var list = new List<int>(Properties.Settings.Default.CollapsedItemIds);
                return list.Exists(n => n == id);
            }
            catch { return false; }
        }
    }
}
