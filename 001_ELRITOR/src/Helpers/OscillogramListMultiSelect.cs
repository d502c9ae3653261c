/*
 * Adds checkbox multi-select to a WPF ListView of oscillogram files through attached properties.
 * Enabling hooks the list's preview left-click. A click inside a CheckBox tagged "Select" toggles
 * IsChecked on the row's InfoOscFile and makes that row the anchor. Shift+click sets every row
 * from the anchor to the clicked row to the clicked row's new value. One anchor per list is kept
 * in a static dictionary.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ELRITOR.Model.ElritorDIN_Models;
namespace ELRITOR.Helpers
{
    /// <summary>
    /// Minimal multi-select helper for oscillogram list in DIN tab.
    /// </summary>
    public static class OscillogramListMultiSelect
    {
        /// <summary>
        /// Only checkboxes with exactly this Tag are handled; all others toggle normally.
        /// </summary>
        public const string TagSelect = "Select";
        public static readonly DependencyProperty EnabledProperty =
            DependencyProperty.RegisterAttached(
                "Enabled",
                typeof(bool),
                typeof(OscillogramListMultiSelect),
                new PropertyMetadata(false, OnEnabledChanged));
        /// <summary>
        /// Optional sequence that sets the row order used for ranges, falling back to the list's
        /// ItemsSource.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.RegisterAttached(
                "ItemsSource",
                typeof(IEnumerable),
                typeof(OscillogramListMultiSelect),
                new PropertyMetadata(null));
        // It captures one shared anchor per list and then reuses it for range operations.
        public static void SetEnabled(DependencyObject d, bool v) => d.SetValue(EnabledProperty, v);
        public static bool GetEnabled(DependencyObject d) => (bool)d.GetValue(EnabledProperty);
        public static void SetItemsSource(DependencyObject d, IEnumerable v) => d.SetValue(ItemsSourceProperty, v);
        public static IEnumerable GetItemsSource(DependencyObject d) => (IEnumerable)d.GetValue(ItemsSourceProperty);
        private class State
        {
            public InfoOscFile Anchor;
        }
        /// <summary>
        /// Entries stay until the list unloads or Enabled goes false; unloading drops only the anchor,
        /// Enabled going false also removes the handler.
        /// </summary>
        private static readonly Dictionary<ListView, State> _states = new();
        private static State GetState(ListView lv)
        {
            if (!_states.TryGetValue(lv, out var st))
            {
                st = new State();
                _states[lv] = st;
            }
            return st;
        }
        private static void OnEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not ListView lv) return;
            if ((bool)e.NewValue)
            {
                // The preview event runs before the CheckBox handles the click itself.
                lv.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
                lv.Unloaded += OnListViewUnloaded;
                // Initialize per-listview anchor.
                GetState(lv);
            }
            else
            {
                lv.PreviewMouseLeftButtonDown -= OnPreviewMouseLeftButtonDown;
                lv.Unloaded -= OnListViewUnloaded;
                _states.Remove(lv);
            }
        }
        private static void OnListViewUnloaded(object sender, RoutedEventArgs e)
        {
            // State is created again on the next click after the list is loaded.
            if (sender is ListView lv) _states.Remove(lv);
        }
        private static void OnPreviewMouseLeftButtonDown(object? sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (sender is not ListView lv) return;
            var cb = FindAncestor<CheckBox>(e.OriginalSource as DependencyObject);
            if (cb == null) return;
            // A Tag that is missing or not a string compares as null, so the click is ignored.
            if (cb.Tag as string != TagSelect) return;
            if (cb.DataContext is not InfoOscFile signal) return;
            bool shift =
                (System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Shift) ==
                System.Windows.Input.ModifierKeys.Shift;
            var st = GetState(lv);
            // The new value is the clicked file's state inverted, and Shift+click writes it across
            // the whole range, so a range can clear as well as check.
            bool value = !signal.IsChecked;
            if (!shift)
            {
                // Normal click toggles a single oscillogram and becomes new anchor.
                signal.IsChecked = value;
                st.Anchor = signal;
            }
            else
            {
                // Shift click applies the current value to all items between anchor and clicked item.
                var a = st.Anchor ?? GetItems(lv).FirstOrDefault() ?? signal;
                RangeSelect(lv, a, signal, value);
                // An existing anchor is kept, so repeated Shift+clicks extend from the same
                // starting row.
                if (st.Anchor == null) st.Anchor = signal;
            }
            // Handling the event stops the CheckBox from flipping IsChecked a second time.
            e.Handled = true;
        }
        private static void RangeSelect(ListView lv, InfoOscFile a, InfoOscFile b, bool value)
        {
            if (a == null || b == null) return;
            // With the anchor at index 1, a Shift+click at index 4 on an unchecked file checks
            // items 1 through 4. If either end is no longer in the list, nothing changes.
            var items = GetItems(lv).ToList();
            int ia = items.IndexOf(a);
            int ib = items.IndexOf(b);
            if (ia < 0 || ib < 0) return;
            if (ia > ib) (ia, ib) = (ib, ia);
            for (int i = ia; i <= ib; i++)
            {
                items[i].IsChecked = value;
            }
        }
        private static IEnumerable<InfoOscFile> GetItems(ListView lv)
        {
            var src = GetItemsSource(lv) ?? lv.ItemsSource;
            if (src == null) yield break;
            // Items that are not InfoOscFile are skipped and do not count toward positions.
            foreach (var o in src)
            {
                if (o is InfoOscFile s)
                    yield return s;
            }
        }
        /// <summary>
        /// Walks up the visual tree from the hit element, returning the element itself if it is a
        /// T, or null past the root.
        /// </summary>
        private static T? FindAncestor<T>(DependencyObject? current) where T : DependencyObject
        {
            while (current != null)
            {
                if (current is T typed) return typed;
                current = System.Windows.Media.VisualTreeHelper.GetParent(current);
            }
            return null;
        }
    }
}
