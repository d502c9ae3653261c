/*
 * Attached properties that give a TreeView of Modbus and IEC 60870 servers checkbox
 * multi-selection of their signals. Enabling hooks preview mouse and key handlers and keeps a
 * State per TreeView; ServersSource supplies the server objects, whose signal lists are read by
 * reflection. A click on a signal checkbox selects that signal alone, Ctrl toggles it, Shift
 * selects a range from the anchor and Ctrl+Shift adds that range. Ctrl+A checks servers or signals
 * depending on what is under the mouse. Selection lives in the models' IsChecked-style properties,
 * not in the TreeView.
 */
using ELRITOR.Model.HibiscusModels;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ELRITOR.Helpers;
public static class TreeViewMultiSelect
{
    /// <summary>
    /// Setting true subscribes the handlers and creates state; setting false unsubscribes them and
    /// drops the state. The callback runs only when the value actually changes, so the handlers are
    /// not subscribed twice.
    /// </summary>
    public static readonly DependencyProperty EnabledProperty =
        DependencyProperty.RegisterAttached(
            "Enabled", typeof(bool), typeof(TreeViewMultiSelect),
            new PropertyMetadata(false, OnEnabledChanged));

    public static void SetEnabled(DependencyObject d, bool v) => d.SetValue(EnabledProperty, v);
    public static bool GetEnabled(DependencyObject d) => (bool)d.GetValue(EnabledProperty);

    /// <summary>
    /// Without this collection no servers are found. Plain and Ctrl clicks still toggle the clicked
    /// signal, but range selection and Ctrl+A do nothing.
    /// </summary>
    public static readonly DependencyProperty ServersSourceProperty =
        DependencyProperty.RegisterAttached(
            "ServersSource", typeof(IEnumerable), typeof(TreeViewMultiSelect),
            new PropertyMetadata(null));

    public static void SetServersSource(DependencyObject d, IEnumerable v) => d.SetValue(ServersSourceProperty, v);
    public static IEnumerable GetServersSource(DependencyObject d) => (IEnumerable)d.GetValue(ServersSourceProperty);

    /// <summary>
    /// AnchorItem is the fixed end of Shift ranges. The other two fields record the most recent
    /// click.
    /// </summary>
    private class State
    {
        public TreeView Tv;
        public object AnchorItem;
        public object LastClickedItem;
        public object LastClickedServer;
    }

    /// <summary>
    /// Entries are removed when Enabled is set back to false or when the TreeView is unloaded; an
    /// unloaded TreeView gets a fresh entry on its next use.
    /// </summary>
    private static readonly Dictionary<TreeView, State> _states = new();

    private static void OnUnloaded(object sender, RoutedEventArgs e)
    {
        if (sender is TreeView tv) _states.Remove(tv);
    }

    private static State GetState(TreeView tv)
    {
        if (!_states.TryGetValue(tv, out var st))
        {
            st = new State { Tv = tv };
            _states[tv] = st;
        }
        return st;
    }

    private static void OnEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // On elements other than a TreeView the value is stored but has no effect.
        if (d is not TreeView tv) return;

        if ((bool)e.NewValue)
        {
            tv.PreviewMouseDown += OnPreviewMouseDown;
            tv.PreviewKeyDown += OnPreviewKeyDown;
            tv.Unloaded += OnUnloaded;
            GetState(tv);
        }
        else
        {
            tv.PreviewMouseDown -= OnPreviewMouseDown;
            tv.PreviewKeyDown -= OnPreviewKeyDown;
            tv.Unloaded -= OnUnloaded;
            _states.Remove(tv);
        }
    }

    private static void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (sender is not TreeView tv) return;

        // Marking the key as handled stops Ctrl+A from going further. The target is the item under
        // the mouse, not the focused item.
        if (e.Key == Key.A && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
        {
            e.Handled = true;

            var itemFromMouse = GetDataItemFromMouse(tv);

            if (itemFromMouse is not null)
            {
                // Pointing at a server checks every server's own box, not its signals. Pointing at
                // a signal checks all signals of that signal's server. Anything else, or nothing
                // under the mouse, checks every signal of every server.
                if (IsServer(itemFromMouse))
                {
                    SelectAllParents(tv, true);
                }
                else if (IsSignal(itemFromMouse))
                {
                    var server = FindServerForSignal(tv, itemFromMouse);

                    if (server is not null)
                    {
                        SelectAllInServer(tv, server, true);
                    }
                    else
                    {
                        SelectAllInAllServers(tv, true);
                    }
                }
                else
                {
                    SelectAllInAllServers(tv, true);
                }
            }
            else
            {
                SelectAllInAllServers(tv, true);
            }
        }
    }

    /// <summary>
    /// Only the HibiscusModels server classes get their box set (IsChecked or IsChecked_Device);
    /// ElritorDIN_Models servers are left unchanged.
    /// </summary>
    private static void SelectAllParents(TreeView tv, bool value)
    {
        foreach (var server in GetAllServers(tv))
        {
            if (server is ModbusServer ms)
            {
                ms.IsChecked = value;
                continue;
            }

            if (server is IEC60870Server iec)
            {
                iec.IsChecked_Device = value;
                continue;
            }
        }
    }

    private static void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        if (sender is not TreeView tv)
            return;

        var st = GetState(tv);

        // Only clicks inside a CheckBox are handled; clicks anywhere else keep the TreeView's
        // normal behaviour.
        var cb = FindAncestor<CheckBox>(e.OriginalSource as DependencyObject);
        if (cb is null)
            return;

        var dataItem = cb.DataContext;

        if (dataItem is null)
            return;

        var isCtrl = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
        var isShift = (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;

        // This is null for servers and for signals not listed under any server in ServersSource.
        var server = FindServerForSignal(tv, dataItem);

        if (server is not null)
            st.LastClickedServer = server;

        if (st.AnchorItem == null && !isCtrl && !isShift)
        {
            st.AnchorItem = dataItem;
        }

        // A server click is not marked handled, so the CheckBox toggles itself. A plain server
        // click also clears the anchor that may have been set just above.
        if (IsServer(dataItem))
        {
            st.LastClickedServer = dataItem;
            st.LastClickedItem = dataItem;

            if (!isCtrl && !isShift)
                st.AnchorItem = null;

            return;
        }

        // The tag chooses which flag of a HibiscusModels MemoryMaps60870Input changes; the other
        // signal types ignore it.
        var tag = cb.Tag as string;

        // Computed from the checkbox value before anything changes, with null treated as
        // unchecked.
        var newState = !cb.IsChecked.GetValueOrDefault();

        // Clears every signal and then sets this one to the inverted value, so a plain click on
        // the only checked signal unchecks it. That signal becomes the new anchor.
        if (!isCtrl && !isShift)
        {
            ClearAllSelections(tv, tag);
            ToggleSignal(dataItem, newState, tag);
            st.AnchorItem = dataItem;
        }
        else if (isCtrl && !isShift)
        {
            ToggleSignal(dataItem, newState, tag);

            if (st.AnchorItem == null)
                st.AnchorItem = dataItem;
        }
        else if (!isCtrl && isShift)
        {
            // With no anchor, the range starts from the first visible signal.
            if (st.AnchorItem == null)
                st.AnchorItem = GetAllVisibleSignals(tv).FirstOrDefault();

            RangeSelect(tv, st.AnchorItem, dataItem, addToExisting: false, tag);
        }
        else if (isCtrl && isShift)
        {
            if (st.AnchorItem == null)
                st.AnchorItem = dataItem;

            RangeSelect(tv, st.AnchorItem, dataItem, addToExisting: true, tag);
        }

        st.LastClickedItem = dataItem;
        // Marking the click as handled keeps the CheckBox from toggling itself, because the models
        // have already been updated.
        e.Handled = true;
    }

    /// <summary>
    /// The range runs over the flat order of visible signals across all servers, so it can span
    /// servers. If either end is under a collapsed server, IndexOf returns -1 and nothing changes.
    /// </summary>
    private static void RangeSelect(TreeView tv, object a, object b, bool addToExisting, string tag)
    {
        if (a == null || b == null) return;

        var list = GetAllVisibleSignals(tv).ToList();
        int iA = list.IndexOf(a);
        int iB = list.IndexOf(b);
        if (iA < 0 || iB < 0) return;

        if (!addToExisting)
            ClearAllSelections(tv, tag);

        // Swaps the ends so the loop runs upward. An anchor at index 5 and a click at index 2
        // checks indices 2 to 5, four signals.
        if (iA > iB) (iA, iB) = (iB, iA);

        for (int i = iA; i <= iB; i++)
            ToggleSignal(list[i], true, tag);
    }

    private static void SelectAllInAllServers(TreeView tv, bool value)
    {
        foreach (var server in GetAllServers(tv))
            SelectAllInServer(tv, server, value);
    }

    private static void SelectAllInServer(TreeView tv, object server, bool value)
    {
        // No tag is passed, so a HibiscusModels MemoryMaps60870Input has all three of its flags
        // set.
        foreach (var signal in GetSignalsOfServer(server))
            ToggleSignal(signal, value);
    }

    private static void ClearAllSelections(TreeView tv, string tag)
    {
        // Clearing reaches signals under collapsed servers too, while ranges cover only visible
        // ones.
        foreach (var signal in GetAllSignals(tv))
            ToggleSignal(signal, false, tag);
    }

    /// <summary>
    /// Each test covers both the HibiscusModels and the ElritorDIN_Models class of the same name.
    /// </summary>
    private static bool IsServer(object obj) =>
        obj is ModbusServer || obj is ELRITOR.Model.ElritorDIN_Models.ModbusServer ||
        obj is IEC60870Server || obj is ELRITOR.Model.ElritorDIN_Models.IEC60870Server;

    private static bool IsSignal(object obj) =>
        obj is ModbusInputs || obj is ELRITOR.Model.ElritorDIN_Models.ModbusInputs ||
        obj is MemoryMaps60870Input || obj is ELRITOR.Model.ElritorDIN_Models.MemoryMaps60870Input;

    private static IEnumerable<object> GetAllServers(TreeView tv)
    {
        var src = GetServersSource(tv);
        if (src is null) yield break;

        foreach (var obj in src)
        {
            if (IsServer(obj)) yield return obj;
        }
    }

    /// <summary>
    /// Returns the server's IsNotExpanded value when that property exists (false if the value is
    /// not a bool). Returns true when the property is absent or the server is null.
    /// </summary>
    private static bool IsServerExpanded(object server)
    {
        if (server == null) return true;

        var prop = server.GetType().GetProperty("IsNotExpanded");
        if (prop != null)
            return (prop.GetValue(server, null) as bool?) ?? false;

        return true;
    }

    private static IEnumerable<object> GetSignalsOfServer(object server, bool onlyIfServerExpanded = false)
    {
        if (server == null) yield break;

        if (onlyIfServerExpanded && !IsServerExpanded(server))
            yield break;

        // These property names are read by reflection. A server may expose either or both, and a
        // missing or null property is skipped, so renaming a model property leaves that list
        // empty.
        var names = new[] { "ModbusInputs", "MemoryMap60870Inputs" };

        foreach (var name in names)
        {
            var pi = server.GetType().GetProperty(name);
            if (pi == null) continue;

            var seq = pi.GetValue(server, null) as System.Collections.IEnumerable;
            if (seq == null) continue;

            foreach (var s in seq)
                if (IsSignal(s)) yield return s;
        }
    }

    private static IEnumerable<object> GetAllSignals(TreeView tv)
    {
        foreach (var server in GetAllServers(tv))
            foreach (var signal in GetSignalsOfServer(server, false))
                yield return signal;
    }

    private static IEnumerable<object> GetAllVisibleSignals(TreeView tv)
    {
        foreach (var server in GetAllServers(tv))
            foreach (var signal in GetSignalsOfServer(server, true))
                yield return signal;
    }

    /// <summary>
    /// Null maps to false. For a HibiscusModels MemoryMaps60870Input, "Serv_1" sets only
    /// IsCheckedServ_1, "Serv_2" sets only IsCheckedServ_2, and any other tag, null included, sets
    /// all three flags. Objects of other types are left unchanged.
    /// </summary>
    private static void ToggleSignal(object signal, bool? value, string tag = null)
    {
        switch (signal)
        {
            case ModbusInputs ms:
                ms.IsChecked = value.GetValueOrDefault();
                break;
            case ELRITOR.Model.ElritorDIN_Models.ModbusInputs mElritor:
                mElritor.IsChecked = value.GetValueOrDefault();
                break;
            case ELRITOR.Model.ElritorDIN_Models.MemoryMaps60870Input cs:
                cs.IsChecked = value.GetValueOrDefault();
                break;
            case MemoryMaps60870Input ip:
                if (tag == "Serv_1")
                {
                    ip.IsCheckedServ_1 = value.GetValueOrDefault();
                    break;
                }

                if (tag == "Serv_2")
                {
                    ip.IsCheckedServ_2 = value.GetValueOrDefault();
                    break;
                }

                ip.IsChecked = value.GetValueOrDefault();
                ip.IsCheckedServ_1 = value.GetValueOrDefault();
                ip.IsCheckedServ_2 = value.GetValueOrDefault();
                break;
        }
    }

    /// <summary>
    /// A linear scan over every signal that compares by reference, so an equal but distinct
    /// instance is not found.
    /// </summary>
    private static object FindServerForSignal(TreeView tv, object signal)
    {
        foreach (var server in GetAllServers(tv))
            foreach (var sig in GetSignalsOfServer(server, false))
                if (sig == signal) return server;

        return null;
    }

    /// <summary>
    /// Returns the DataContext of the TreeViewItem that holds keyboard focus, or null when nothing
    /// is focused or the focus is outside any item.
    /// </summary>
    private static object GetDataItemFromFocusedElement(TreeView tv)
    {
        var fe = (Keyboard.FocusedElement as DependencyObject);
        if (fe is not null)
        {
            var tvi = FindAncestor<TreeViewItem>(fe);
            return tvi?.DataContext;
        }
        return null;
    }

    /// <summary>
    /// Starts with the element itself and walks up the visual parents, returning null once the root
    /// is passed.
    /// </summary>
    private static T FindAncestor<T>(DependencyObject current) where T : DependencyObject
    {
        while (current != null)
        {
            if (current is T t) return t;
            current = VisualTreeHelper.GetParent(current);
        }
        return null;
    }

    /// <summary>
    /// Mouse.DirectlyOver lets Ctrl+A act on the item under the pointer even while focus is
    /// elsewhere. The result is null when the pointer is over no item.
    /// </summary>
    private static object GetDataItemFromMouse(TreeView tv)
    {
        var overEl = Mouse.DirectlyOver as DependencyObject;
        if (overEl is not null)
        {
            var tvi = FindAncestor<TreeViewItem>(overEl);
            return tvi?.DataContext;
        }
        return null;
    }
}
