/*
 * Adds checkbox multi-select to a WPF ListView of oscillogram signals through attached properties.
 * Setting Enabled hooks the list's preview left-click. A click inside a CheckBox tagged "Compound"
 * or "Pusk" toggles the matching flag on the row's SignalModelOsc, and Shift+click applies the
 * same new value to every row between a remembered anchor and the clicked row. Each list keeps one
 * anchor per tag in a static dictionary, which is dropped on unload or when Enabled turns false.
 * Pusk is never applied to analog signals.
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
    /// Minimal multi-select helper for oscillogram signal lists in DIN tab.
    /// </summary>
    public static class OscListMultiSelect
    {
        /// <summary>
        /// A CheckBox must carry one of these Tag values to be handled; any other tag leaves the
        /// click to the checkbox itself.
        /// </summary>
        public const string TagCompound = "Compound";
        public const string TagPusk = "Pusk";
        public static readonly DependencyProperty EnabledProperty =
            DependencyProperty.RegisterAttached(
                "Enabled",
                typeof(bool),
                typeof(OscListMultiSelect),
                new PropertyMetadata(false, OnEnabledChanged));
        /// <summary>
        /// Optional sequence that sets the row order for range selection; when it is unset, the
        /// list's own ItemsSource is used.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.RegisterAttached(
                "ItemsSource",
                typeof(IEnumerable),
                typeof(OscListMultiSelect),
                new PropertyMetadata(null));
        // Translates checkbox-only clicks into multi-select updates.
        public static void SetEnabled(DependencyObject d, bool v) => d.SetValue(EnabledProperty, v);
        public static bool GetEnabled(DependencyObject d) => (bool)d.GetValue(EnabledProperty);
        public static void SetItemsSource(DependencyObject d, IEnumerable v) => d.SetValue(ItemsSourceProperty, v);
        public static IEnumerable GetItemsSource(DependencyObject d) => (IEnumerable)d.GetValue(ItemsSourceProperty);
        /// <summary>
        /// Anchors are kept per tag, so a Shift+click on a Pusk checkbox ranges from the last Pusk
        /// click, not the last Compound click.
        /// </summary>
        private class State
        {
            public SignalModelOsc AnchorCompound;
            public SignalModelOsc AnchorPusk;
        }
        /// <summary>
        /// Keyed by the ListView itself, so an entry lives until the list unloads or Enabled is set
        /// back to false; it is recreated on the next click.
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
                // The preview (tunnelling) event runs before the CheckBox handles the click
                // itself.
                lv.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
                lv.Unloaded += OnUnloaded;
                // Initialize per-listview/per-tag anchors.
                GetState(lv);
            }
            else
            {
                lv.PreviewMouseLeftButtonDown -= OnPreviewMouseLeftButtonDown;
                lv.Unloaded -= OnUnloaded;
                _states.Remove(lv);
            }
        }
        private static void OnUnloaded(object? sender, RoutedEventArgs e)
        {
            if (sender is ListView lv) _states.Remove(lv);
        }
        private static void OnPreviewMouseLeftButtonDown(object? sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (sender is not ListView lv) return;
            // Starts from the element actually hit, such as the box or its text, and walks up to
            // the enclosing CheckBox.
            var cb = FindAncestor<CheckBox>(e.OriginalSource as DependencyObject);
            if (cb == null) return;
            if (cb.DataContext is not SignalModelOsc signal) return;
            if (cb.Tag is not string tag) return;
            if (tag != TagCompound && tag != TagPusk) return;
            // Pusk clicks on analog signals are left unhandled.
            if (tag == TagPusk && signal.TypeSignal == TypeSignal.Analog) return;
            // This is a bitwise test, so Shift held together with Ctrl or Alt still counts as a
            // range click.
            bool shift =
                (System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Shift) ==
                System.Windows.Input.ModifierKeys.Shift;
            var st = GetState(lv);
            // The new value is the clicked row's flag inverted, and a range click writes that same
            // value to every row, so a range can both set and clear.
            bool value = !GetFlag(signal, tag);
            if (!shift)
            {
                // Toggle only clicked signal and set it as range anchor.
                SetFlag(signal, tag, value);
                SetAnchor(st, tag, signal);
            }
            else
            {
                // Shift+click selects/clears inclusive range around current anchor.
                var a = GetAnchor(st, tag)
                       ?? GetVisibleSignals(lv).FirstOrDefault(s => CanApplyTag(s, tag))
                       ?? signal;
                RangeSelect(lv, a, signal, tag, value);
                // An existing anchor is left in place, so repeated Shift+clicks all extend from
                // the same starting row.
                if (GetAnchor(st, tag) == null)
                    SetAnchor(st, tag, signal);
            }
            // Marking the event handled keeps the CheckBox from toggling again after the helper
            // has set the flag.
            e.Handled = true;
        }
        private static void RangeSelect(ListView lv, SignalModelOsc a, SignalModelOsc b, string tag, bool value)
        {
            if (a == null || b == null) return;
            // Positions come from the current item order, and if either end is no longer present
            // nothing changes. An anchor at index 5 and a click at index 2 are swapped, so rows 2
            // to 5 are set, with analog rows skipped for Pusk.
            var items = GetVisibleSignals(lv).ToList();
            int ia = items.IndexOf(a);
            int ib = items.IndexOf(b);
            if (ia < 0 || ib < 0) return;
            if (ia > ib) (ia, ib) = (ib, ia);
            for (int i = ia; i <= ib; i++)
            {
                var s = items[i];
                if (!CanApplyTag(s, tag)) continue;
                SetFlag(s, tag, value);
            }
        }
        private static IEnumerable<SignalModelOsc> GetVisibleSignals(ListView lv)
        {
            // Items that are not SignalModelOsc are skipped, so indices count signals only.
            var src = GetItemsSource(lv) ?? lv.ItemsSource;
            if (src == null) yield break;
            foreach (var o in src)
                if (o is SignalModelOsc s)
                    yield return s;
        }
        private static bool CanApplyTag(SignalModelOsc signal, string tag)
        {
            return tag != TagPusk || signal.TypeSignal != TypeSignal.Analog;
        }
        private static bool GetFlag(SignalModelOsc signal, string tag)
        {
            return tag == TagPusk ? signal.IsPuskOrgan : signal.IsCompoundInOsc;
        }
        private static void SetFlag(SignalModelOsc signal, string tag, bool value)
        {
            if (tag == TagPusk)
                signal.IsPuskOrgan = value;
            else
                signal.IsCompoundInOsc = value;
        }
        private static SignalModelOsc GetAnchor(State st, string tag) =>
            tag == TagPusk ? st.AnchorPusk : st.AnchorCompound;
        private static void SetAnchor(State st, string tag, SignalModelOsc signal)
        {
            if (tag == TagPusk)
                st.AnchorPusk = signal;
            else
                st.AnchorCompound = signal;
        }
        /// <summary>
        /// Returns the element itself if it is already a T, or null once it passes the root of the
        /// visual tree.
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
