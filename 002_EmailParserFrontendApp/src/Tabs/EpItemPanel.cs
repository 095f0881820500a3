using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EmailParserFrontendApp.Tabs
{
    /// <summary>
    /// Base of the editor panels a tab shows for one item (DataContext = the item).
    /// </summary>
    public class EpItemPanel : UserControl
    {
        /// <summary>
        /// Called by the TabManager when the tab closes: release subscriptions and timers.
        /// </summary>
        public virtual void Closing()
        {
        }

        /// <summary>
        /// First descendant of type T of depObj (depth first), or null. Parts not rendered yet
        /// (no visual children) are searched through their logical children.
        /// </summary>
        public T GetChildOfType<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj == null) return null;

            foreach (var child in GetChildren(depObj))
            {
                var result = (child as T) ?? GetChildOfType<T>(child);
                if (result != null) return result;
            }
            return null;
        }

        private static IEnumerable<DependencyObject> GetChildren(DependencyObject depObj)
        {
            var count = depObj is Visual ? VisualTreeHelper.GetChildrenCount(depObj) : 0;
            if (count > 0)
            {
                return Enumerable.Range(0, count).Select(i => VisualTreeHelper.GetChild(depObj, i));
            }
            return LogicalTreeHelper.GetChildren(depObj).OfType<DependencyObject>();
        }
    }
}
