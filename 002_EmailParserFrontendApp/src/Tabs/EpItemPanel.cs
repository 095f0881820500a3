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
        /// First descendant of type T in the visual tree of depObj (depth first), or null.
        /// </summary>
        public T GetChildOfType<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj == null) return null;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                var child = VisualTreeHelper.GetChild(depObj, i);
                var result = (child as T) ?? GetChildOfType<T>(child);
                if (result != null) return result;
            }
            return null;
        }
    }
}
