/*
 * Code-behind for a WPF page that creates a settings view model, makes it the DataContext, and
 * turns UI events into calls on it or direct edits to its node tree. Tree selection, tab switches,
 * context-menu clicks and key presses are routed into this model. The modelView field is set in
 * the constructor and is read by almost every handler. Drag-and-drop handlers share
 * _previousString so that a drag leaving a TextBlock restores the text it had on entry. Inline
 * renaming links a ToggleButton and a TextBox through each other's Tag: checking the toggle starts
 * editing, and Return, Escape or lost focus ends it.
 */
using ELRITOR.Model;
using ELRITOR.Model.CidParse;
using ELRITOR.Model.CidParse.Nodes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace ELRITOR.View.HibiscusViews.SettingsViews
{
    /// <summary>
    /// Логика взаимодействия для Settings61850View.xaml
    /// </summary>
    public partial class Settings61850View : Page
    {
        #region dnd
        /// <summary>
        /// Структура курсора мыши (коордиинаты по Х и У)
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct Win32Point
        {
            /// <summary>
            /// Screen coordinates in pixels, laid out in declaration order; TextBttnDragOver fills
            /// it from the page position converted with PointToScreen.
            /// </summary>
            public Int32 x;
            public Int32 y;
        };
        /// <summary>
        /// Старое значение текстового поля подрагиваемого объекта
        /// </summary>
        private string _previousString;
        /// <summary>
        /// Изменяет задний фон текстовый поле объекта при наведение на него подрагиваемого объекта
        /// </summary>
        /// <param name="sender">Объект, над котоым проходиться подрагиваемый объект </param>
        /// <param name="e">Аругменты мыши</param>
        private void TextBttnDragEnter(object sender, DragEventArgs e)
        {
            if (sender is TextBlock btn)
            {
                // The text is saved before any highlight, so TextBttnDragLeave can put it back
                // even when the drag carries no string data.
                _previousString = btn.Text;
                if (e.Data.GetDataPresent(DataFormats.StringFormat))
                {
                    var dataString = (string)e.Data.GetData(DataFormats.StringFormat);
                    // Only string payloads get the highlight, a translucent green with alpha 50 of
                    // 255; other payloads leave the background unchanged.
                    btn.Background = new SolidColorBrush(Color.FromArgb(50, 127, 255, 155));
                }
            }
        }
        /// <summary>
        /// Возвращает исходный задний фона у текстового поля объекта, после окончания наведения на него подрагиваемого объекта
        /// </summary>
        /// <param name="sender">Объект, над котоым проходиться подрагиваемый объект </param>
        /// <param name="e">Аругменты мыши</param>
        private void TextBttnDragLeave(object sender, DragEventArgs e)
        {
            if (sender is TextBlock btn)
            {
                btn.Background = Brushes.Transparent;
                btn.Text = _previousString;
            }
        }
        /// <summary>
        /// Обрабатывает момент расположения подрагиваемого объекта над объектом
        /// </summary>
        /// <param name="sender">Объект, над котоым проходиться подрагиваемый объект </param>
        /// <param name="e">Аругменты мыши</param>
        private void TextBttnDragOver(object sender, DragEventArgs e)
        {
            // Move is the default effect; a string payload widens it to Copy or Move.
            e.Effects = DragDropEffects.Move;
            System.Windows.Point p = PointToScreen(e.GetPosition(this));
            Win32Point w32Mouse = new Win32Point { x = (Int32)p.X, y = (Int32)p.Y };
            if (e.Data.GetDataPresent(DataFormats.StringFormat))
            {
                e.Effects = DragDropEffects.Copy | DragDropEffects.Move;
            }
        }
        /// <summary>
        /// Обрабатывает результат подрагиваемого объекта
        /// </summary>
        /// <param name="sender">Объект, на который был вброшен подрагиваемый объект </param>
        /// <param name="e">Аругменты мыши</param>
        private void TextBttnDrop(object sender, DragEventArgs e)
        {
            // Reads DataFormats.Text, so a payload without text gives null and the TextBlock keeps
            // its current text, but the highlight is still cleared.
            var buttonString = (string)e.Data.GetData(DataFormats.Text);
            if (buttonString != null)
                (sender as TextBlock).Text = buttonString;

            (sender as TextBlock).Background = Brushes.Transparent;
        }
        #endregion
        /// <summary>
        /// Accepts only a non-empty run of hex digits, so "1aF" passes while "" and "0x1" fail. It
        /// is compiled once and shared by both hex handlers.
        /// </summary>
        private static readonly Regex hexRegex = new Regex("^[0-9A-Fa-f]+$", RegexOptions.Compiled);
        /// <summary>
        /// Конструктор
        /// </summary>
        public Settings61850View()
        {
            InitializeComponent();
            // The view model is created after InitializeComponent, and bindings resolve only once
            // it becomes the DataContext on the next line.
            modelView = new ModelView.ElritorViewModels.Settings61850ModelView();
            DataContext = modelView;
        }
        public ModelView.ElritorViewModels.Settings61850ModelView modelView;

        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // The offset moves by the raw wheel delta, usually 120 per notch. A notch up (delta
            // +120) lowers the offset by 120, scrolling toward the top.
            ScrollVert.ScrollToVerticalOffset(ScrollVert.VerticalOffset - e.Delta);
            // Marking the event handled stops nested controls from also consuming the wheel, so
            // this outer viewer always scrolls.
            e.Handled = true;
        }
        private void ScrollViewer_PreviewMouseWheel_1(object sender, MouseWheelEventArgs e)
        {
            ScrollVertGoose.ScrollToVerticalOffset(ScrollVertGoose.VerticalOffset - e.Delta);
            e.Handled = true;
        }

        /// <summary>
        /// Opens the TextBox's context menu directly and marks the event handled, which keeps the
        /// box's own right-click handling from running.
        /// </summary>
        private void TextBox_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            (sender as TextBox).ContextMenu.IsOpen = true;
            e.Handled = true;
        }

        private void TabItem_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = false;
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (sender is MenuItem m)
            {
                if (m.DataContext is Model.DataSet d)
                {
                    // Removes the clicked data set from the first NodeLN0 of the selected logical
                    // device. First throws if that device has no NodeLN0.
                    modelView.SelectedLogicalDevice.ChildNodes.OfType<NodeLN0>().First().DataSet.Remove(d);
                }
            }
        }

        private void DuplicateDataSet_Click(object sender, RoutedEventArgs e)
        {
            if (sender is MenuItem m)
            {
                if (m.DataContext is Model.DataSet d)
                {
                    Model.DataSet newDataSet = new Model.DataSet();
                    newDataSet.SetState(d);
                    // Splits a name into a non-digit prefix and a trailing number. "DS12" gives
                    // "DS" and 12, while "A1B2" or "12" do not match and take the else branch.
                    Match number = Regex.Match(newDataSet.Name, @"^(\D+?)(\d+)$");
                    if (number.Success)
                    {
                        string prefix = number.Groups[1].Value;
                        // A digit run beyond int range makes int.Parse throw.
                        var numberStr = int.Parse(number.Groups[2].Value);
                        numberStr++;
                        // Counts up from the next number until the name is unused in the same
                        // NodeLN0. Copying "DS12" when "DS13" exists yields "DS14".
                        while (modelView.SelectedLogicalDevice.ChildNodes.OfType<NodeLN0>().First().IsNameIsExist(prefix + numberStr.ToString()))
                        {
                            numberStr++;
                        }
                        newDataSet.Name = prefix + numberStr.ToString();
                    }
                    else
                    {
                        // Without a trailing number, a number starting at 1 is appended and
                        // incremented until the name is free. Copying "Main" gives "Main2" if "Main1" already exists.
                        string baseName = newDataSet.Name;
                        int suffix = 1;
                        while (modelView.SelectedLogicalDevice.ChildNodes.OfType<NodeLN0>().First().IsNameIsExist(baseName + suffix.ToString()))
                        {
                            suffix++;
                        }
                        newDataSet.Name = baseName + suffix.ToString();
                    }
                    // The copy is added only after its name is settled, so the uniqueness loop
                    // never sees the copy itself.
                    modelView.SelectedLogicalDevice.ChildNodes.OfType<NodeLN0>().First().DataSet.Add(newDataSet);
                }
            }
        }

        private void HexTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Any typed text that is not all hex digits is swallowed before it reaches the box.
            e.Handled = !hexRegex.IsMatch(e.Text);
        }

        private void HexTextBox_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(DataFormats.Text))
            {
                var pastedText = (string)e.DataObject.GetData(DataFormats.Text);
                // Pasted text must be entirely hex. A paste such as "12 34" is cancelled as a
                // whole, not filtered.
                if (!hexRegex.IsMatch(pastedText))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                // Pastes with no text format are refused.
                e.CancelCommand();
            }
        }

        private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // The cast throws if the tree ever selects an item that is not a NodeBase; a null
            // selection passes through.
            modelView.SelectedNode = (NodeBase)TreeView.SelectedItem;
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Gives null when the selected tab item is not a DataSet, and that value is still
            // passed on.
            DataSet dataSet = (sender as TabControl).SelectedItem as DataSet;
            modelView.CheckTreeByDataSet(dataSet);
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Checks only the first character of the typed text, and throws if the text is empty.
            e.Handled = !Char.IsDigit(e.Text, 0);
        }

        private void AddNewLogicalNode_Click(object sender, RoutedEventArgs e)
        {
            MenuItem m = sender as MenuItem;
            NodeLD node = m.DataContext as NodeLD;
            if (node != null)
            {
                // The menu item's header text is what names the logical node to add.
                modelView.AddNewLogicalNodeCommandExecuted(m.Header.ToString(), node);
            }
        }
        private void DeleteLogicalNode_Click(object sender, RoutedEventArgs e)
        {
            NodeLN node = (sender as MenuItem).DataContext as NodeLN;
            if (node != null)
            {
                modelView.DeleteLogicalNodeCommandExecuted(node);
            }
        }
        private void DeleteLogicalDevice_Click(object sender, RoutedEventArgs e)
        {
            NodeLD node = (sender as MenuItem).DataContext as NodeLD;
            if (node != null)
            {
                modelView.DeleteLogicalDeviceCommandExecuted(node);
            }
        }

        private void CopyOnceDO_Click(object sender, RoutedEventArgs e)
        {
            NodeDO node = (sender as MenuItem).DataContext as NodeDO;
            if (node != null)
            {
                // A DO named "Beh", or any DO under a node named "LLN0" or "LPHD1", is left
                // untouched. The copy and delete handlers below repeat the same guard.
                if (node.Name == "Beh" || node.Parent.Name == "LLN0" || node.Parent.Name == "LPHD1")
                {
                    return;
                }
                modelView.CloneDO(node);
            }
        }

        private void CopyNotOnceDO_Click(object sender, RoutedEventArgs e)
        {
            NodeDO node = (sender as MenuItem).DataContext as NodeDO;
            if (node != null)
            {
                if (node.Name == "Beh" || node.Parent.Name == "LLN0" || node.Parent.Name == "LPHD1")
                {
                    return;
                }
                // Passes the DO's own name, unlike CopyOnceDO_Click, which hands the whole node to
                // CloneDO.
                modelView.AddNewDOCommandExecuted(node.Name, node);
            }
        }
        private void DeleteDO_Click(object sender, RoutedEventArgs e)
        {
            NodeDO node = (sender as MenuItem).DataContext as NodeDO;
            if (node != null)
            {
                if (node.Name == "Beh" || node.Parent.Name == "LLN0" || node.Parent.Name == "LPHD1")
                {
                    return;
                }
                // Deletes straight from the parent's child collection without going through the
                // view model.
                node.Parent.ChildNodes.Remove(node);
            }
        }

        private void AddNewDO_Click(object sender, RoutedEventArgs e)
        {
            NodeLN node = (sender as MenuItem).DataContext as NodeLN;
            if (node != null)
            {
                modelView.AddNewDOInLogicalNodeCommandExecuted(node);
            }
        }
        private void TabItem_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            modelView.CheckDataSetActual();
        }

        private void EditNameDatSet(object sender, RoutedEventArgs e)
        {
            if(sender is TextBox t)
            {
                if(t.DataContext is DataSet d)
                {
                    // Calls the data set's rename command with a null parameter.
                    d.OnEditNameCommandExecuted(null);
                }
            }
        }

        private void textHeader_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Return disables the header box before moving focus on; Escape only moves focus
                // and leaves it enabled.
                e.Handled = true;
                (sender as TextBox).IsEnabled = false;

                var tb = sender as TextBox;
                tb?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
            else
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                var tb = sender as TextBox;
                tb?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        private void TabControl_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            var eSource = e?.Source as TabControl;
            if (eSource != null)
            {
                var tabItem = eSource.SelectedItem as TabItem;
                if (tabItem != null)
                {
                    // The tab is matched by its header text, so changing that header in XAML stops
                    // the data-set refresh. Checking e.Source skips SelectionChanged events that
                    // bubble up from nested selectors.
                    if (tabItem.Header?.ToString() == "Наборы данных")
                    {
                        modelView.CheckDataSetActual();
                    }
                }
            }

        }

        private void ItemToggle_Checked(object sender, RoutedEventArgs e)
        {
            ToggleButton toggle = (ToggleButton)sender;
            if(!(toggle.Tag is TextBox rename))
                return;
            // The back-reference lets the TextBox handlers find and uncheck this toggle when
            // editing ends.
            rename.Tag = toggle;
            // The ToolTip holds the text from before editing, and Escape restores it from here.
            rename.ToolTip = rename.Text;
            rename.Focus();
            rename.SelectAll();
        }

        /// <summary>
        /// Unchecking commits the edited text to its binding source, whether the toggle was
        /// unchecked by a key, lost focus or a click.
        /// </summary>
        private void ItemToggle_Unchecked(object sender, RoutedEventArgs e)
        {
            (((ToggleButton)sender).Tag as TextBox)?.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
        }

        private void ItemTb_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            TextBox rename = (TextBox)sender;
            ToggleButton toggle = rename.Tag as ToggleButton;
            if (e.Key == Key.Return)
            {
                // Commits first, then unchecks, which fires ItemToggle_Unchecked and commits the
                // same value a second time.
                rename.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
                if(toggle!=null)
                    toggle.IsChecked = false;
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                if (rename.ToolTip is string toolTip)
                    rename.Text = toolTip;
                // UpdateTarget reloads the bound value over the restored text. Unchecking then
                // runs ItemToggle_Unchecked, which writes that value back, so the source stays
                // unchanged.
                rename.GetBindingExpression(TextBox.TextProperty)?.UpdateTarget();
                if(toggle!=null)
                    toggle.IsChecked = false;
                e.Handled = true;
            }
        }

        private void ItemTb_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox rename = (TextBox)sender;
            ToggleButton toggle = rename.Tag as ToggleButton;
            // Losing focus commits the text just as Return does, so clicking away keeps the edit.
            rename.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
            if(toggle!=null)
                toggle.IsChecked = false;
        }
    }
}
