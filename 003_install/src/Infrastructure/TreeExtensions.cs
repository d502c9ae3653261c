/*
 * Tree walks the window behaviors use to find the window that hosts their element.
 */
using System.Windows;
using System.Windows.Media;

namespace install.Infrastructure
{
    internal static class TreeExtensions
    {
        /// <summary>The top of the visual tree that holds obj: its window once it is shown.</summary>
        public static DependencyObject FindVisualRoot(this DependencyObject obj)
        {
            while (VisualTreeHelper.GetParent(obj) is DependencyObject parent)
                obj = parent;
            return obj;
        }

        /// <summary>The nearest logical ancestor of type T, or null.</summary>
        public static T FindLogicalParent<T>(this DependencyObject obj) where T : DependencyObject
        {
            for (var parent = LogicalTreeHelper.GetParent(obj); parent != null; parent = LogicalTreeHelper.GetParent(parent))
                if (parent is T found)
                    return found;
            return null;
        }
    }
}
