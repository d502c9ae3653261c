/*
 * Exposes an element's visual children and parent through ILinqTree, using VisualTreeHelper for
 * both.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Tumbleweed.Helpers
{
    public class VisualTreeAdapter : ILinqTree<DependencyObject>
    {
        private DependencyObject _item;

        public VisualTreeAdapter(DependencyObject item)
        {
            _item = item;
        }

        /// <summary>
        /// Yields children lazily; the child count is read when enumeration starts, not when
        /// Children is called.
        /// </summary>
        public IEnumerable<DependencyObject> Children()
        {
            int childrenCount = VisualTreeHelper.GetChildrenCount(_item);
            for (int i = 0; i < childrenCount; i++)
            {
                yield return VisualTreeHelper.GetChild(_item, i);
            }
        }

        public DependencyObject Parent => VisualTreeHelper.GetParent(_item);
    }
}
