/*
 * Code-behind for a page that edits a node tree (logical devices, logical nodes, data objects) and
 * data sets held in its own Settings61850ModelView. Context-menu handlers add, clone and delete
 * nodes mostly through the model view. Data sets are removed from, or duplicated into, the DataSet
 * list of the first NodeLN0 child of the model view's selected logical device. Inline renaming
 * pairs a toggle button and a text box that point to each other through Tag. Checking the toggle
 * saves the old text in the box's tooltip, Enter or focus loss commits the binding, and Escape
 * restores the saved text.
 */
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Configuration.Sections;
using ELRITOR.Model;
using ELRITOR.Model.CidParse.Nodes;
using ELRITOR.ModelView.ElritorDINViewModels;

namespace ELRITOR.View.ElritorDIN_Views.SettingsViews
{
    public partial class Settings61850View : Page
    {
        /// <summary>
        /// The regex is shared and compiled, and it needs at least one hex digit. An empty string
        /// fails, and one non-hex character rejects a whole paste.
        /// </summary>
        private static readonly Regex hexRegex = new Regex("^[0-9A-Fa-f]+$", RegexOptions.Compiled);

        public Settings61850ModelView modelView;

        /// <summary>
        /// The sender's context menu is opened at once and the event is marked handled, so the
        /// right-button press goes no further. The sender must be a TextBox with a context menu
        /// set.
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

        /// <summary>
        /// The selected logical device must have a NodeLN0 child, because First throws otherwise.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (sender is MenuItem menuItem && menuItem.DataContext is DataSet dataSet)
            {
                modelView.SelectedLogicalDevice.ChildNodes.OfType<NodeLN0>().First().DataSet.Remove(dataSet);
            }
        }

        /// <summary>
        /// The copy takes its state from the original through SetState and is then renamed to a
        /// name that its NodeLN0 does not yet hold. For example, "DS3" with "DS4" taken becomes
        /// "DS5". A trailing digit run beyond int range makes int.Parse throw.
        /// </summary>
        private void DuplicateDataSet_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is MenuItem menuItem) || !(menuItem.DataContext is DataSet dataSet))
            {
                return;
            }

            DataSet copy = new DataSet();
            copy.SetState(dataSet);

            // The lazy prefix may contain no digits at all, so a name such as "A1B2" fails the
            // match and goes to the else branch, where it becomes "A1B21".
            Match match = Regex.Match(copy.Name, @"^(\D+?)(\d+)$");
            if (match.Success)
            {
                string prefix = match.Groups[1].Value;
                int number = int.Parse(match.Groups[2].Value);
                number++;
                // The search starts one above the original number and climbs past every name
                // already in use.
                while (modelView.SelectedLogicalDevice.ChildNodes.OfType<NodeLN0>().First().IsNameIsExist(prefix + number.ToString()))
                {
                    number++;
                }

                copy.Name = prefix + number.ToString();
            }
            else
            {
                // A name with no trailing digits, or made of digits only, gets a number appended,
                // starting at 1 and raised until the name is unused.
                string baseName = copy.Name;
                int suffix = 1;
                while (modelView.SelectedLogicalDevice.ChildNodes.OfType<NodeLN0>().First().IsNameIsExist(baseName + suffix.ToString()))
                {
                    suffix++;
                }

                copy.Name = baseName + suffix.ToString();
            }

            // The copy is added only after its name has been settled.
            modelView.SelectedLogicalDevice.ChildNodes.OfType<NodeLN0>().First().DataSet.Add(copy);
        }

        private void HexTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !hexRegex.IsMatch(e.Text);
        }

        /// <summary>
        /// A paste is cancelled when it carries no text format, or when its text has any non-hex
        /// character.
        /// </summary>
        private void HexTextBox_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(DataFormats.Text))
            {
                string text = (string)e.DataObject.GetData(DataFormats.Text);
                if (!hexRegex.IsMatch(text))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }

        /// <summary>
        /// The cast throws if the selected item is not a NodeBase. A null selection passes through
        /// as null.
        /// </summary>
        private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            modelView.SelectedNode = (NodeBase)TreeView.SelectedItem;
        }

        /// <summary>
        /// SelectionChanged also bubbles up from nested selectors, but this handler always reads
        /// the sender's own selected item. That item becomes null when the selected tab is not a
        /// DataSet.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DataSet dataSet = (sender as TabControl).SelectedItem as DataSet;
            modelView.CheckTreeByDataSet(dataSet);
        }

        /// <summary>
        /// Only the first character of each input chunk is tested.
        /// </summary>
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !char.IsDigit(e.Text, 0);
        }

        private void AddNewLogicalNode_Click(object sender, RoutedEventArgs e)
        {
            MenuItem previewMenuItem = sender as MenuItem;
            if (previewMenuItem.DataContext is NodeLD context)
            {
                // The clicked menu item's header text is passed as the name of the new logical
                // node, under the device in the item's DataContext.
                modelView.AddNewLogicalNodeCommandExecuted(previewMenuItem.Header.ToString(), context);
            }
        }

        private void DeleteLogicalNode_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as MenuItem).DataContext is NodeLN context)
            {
                modelView.DeleteLogicalNodeCommandExecuted(context);
            }
        }

        private void DeleteLogicalDevice_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as MenuItem).DataContext is NodeLD context)
            {
                modelView.DeleteLogicalDeviceCommandExecuted(context);
            }
        }

        private void CopyOnceDO_Click(object sender, RoutedEventArgs e)
        {
            if (!((sender as MenuItem).DataContext is NodeDO context))
            {
                return;
            }

            // Data objects named "Beh", or whose parent is "LLN0" or "LPHD1", are never cloned,
            // copied or deleted. The same guard repeats in the three data-object handlers below.
            if (context.Name == "Beh" || context.Parent.Name == "LLN0" || context.Parent.Name == "LPHD1")
            {
                return;
            }

            modelView.CloneDO(context);
        }

        private void CopyNotOnceDO_Click(object sender, RoutedEventArgs e)
        {
            if (!((sender as MenuItem).DataContext is NodeDO context))
            {
                return;
            }

            if (context.Name == "Beh" || context.Parent.Name == "LLN0" || context.Parent.Name == "LPHD1")
            {
                return;
            }

            // Unlike CloneDO, this path asks the model view to add a new data object using the
            // source's name.
            modelView.AddNewDOCommandExecuted(context.Name, context);
        }

        private void DeleteDO_Click(object sender, RoutedEventArgs e)
        {
            if (!((sender as MenuItem).DataContext is NodeDO context))
            {
                return;
            }

            if (context.Name == "Beh" || context.Parent.Name == "LLN0" || context.Parent.Name == "LPHD1")
            {
                return;
            }

            // The data object is removed straight from its parent's child list, without going
            // through the model view.
            context.Parent.ChildNodes.Remove(context);
        }

        private void AddNewDO_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as MenuItem).DataContext is NodeLN context)
            {
                modelView.AddNewDOInLogicalNodeCommandExecuted(context);
            }
        }

        private void TabItem_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Right-clicking the tab re-checks the data sets before its menu is used.
            modelView.CheckDataSetActual();
        }

        private void EditNameDatSet(object sender, RoutedEventArgs e)
        {
            if ((sender as TextBox).DataContext is DataSet dataSet)
            {
                // The name edit is started through the data set's own command with a null
                // parameter.
                dataSet.OnEditNameCommandExecuted(null);
            }
        }

        /// <summary>
        /// Enter disables the header box and moves focus on. Escape only moves focus away and
        /// leaves the box enabled with its text as typed.
        /// </summary>
        private void textHeader_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                e.Handled = true;
                (sender as TextBox).IsEnabled = false;
                (sender as TextBox)?.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next));
            }
            else if (e.Key == System.Windows.Input.Key.Escape)
            {
                e.Handled = true;
                (sender as TextBox)?.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next));
            }
        }

        private void TabControl_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            // Checking e.Source filters out selection changes that bubble up from inner lists. The
            // header is compared as a literal string, so the refresh depends on the tab's header
            // text staying exactly "Наборы данных".
            if (e.Source is TabControl tabControl)
            {
                if (tabControl.SelectedItem is TabItem tab)
                {
                    if (tab.Header?.ToString() == "Наборы данных")
                    {
                        modelView.CheckDataSetActual();
                    }
                }
            }
        }

        /// <summary>
        /// The toggle's Tag must hold the TextBox. The back-link from the box to the toggle lets
        /// the key and focus handlers uncheck it, and the tooltip holds the pre-edit text that
        /// Escape restores.
        /// </summary>
        private void ItemToggle_Checked(object sender, RoutedEventArgs e)
        {
            var toggle = (ToggleButton)sender;
            var tb = toggle.Tag as TextBox;
            if (tb is null)
            {
                return;
            }

            tb.Tag = toggle;
            tb.ToolTip = tb.Text;
            tb.Focus();
            tb.SelectAll();
        }

        private void ItemToggle_Unchecked(object sender, RoutedEventArgs e)
        {
            var tb = ((ToggleButton)sender).Tag as TextBox;
            // Unchecking the toggle commits the box's text to its binding source.
            tb?.GetBindingExpression(TextBox.TextProperty)?
                .UpdateSource();
        }

        private void ItemTb_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            var tb = (TextBox)sender;
            var toggle = tb.Tag as ToggleButton;

            if (e.Key == System.Windows.Input.Key.Return)
            {
                // Enter commits first and then unchecks, and unchecking runs the Unchecked commit
                // again on the same text.
                tb.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
                if (toggle is not null) toggle.IsChecked = false;
                e.Handled = true;
            }
            else if (e.Key == System.Windows.Input.Key.Escape)
            {
                if (tb.ToolTip is string oldText)
                {
                    tb.Text = oldText;
                }

                // The target is reloaded before the toggle is unchecked. As a result, the commit
                // in ItemToggle_Unchecked writes back the source's own value instead of the
                // abandoned edit.
                tb.GetBindingExpression(TextBox.TextProperty)?.UpdateTarget();

                if (toggle is not null)
                {
                    toggle.IsChecked = false;
                }

                e.Handled = true;
            }
        }

        private void ItemTb_LostFocus(object sender, RoutedEventArgs e)
        {
            var tb = (TextBox)sender;
            var toggle = tb.Tag as ToggleButton;

            // Losing focus keeps the edit: the text is committed and the toggle is released.
            tb.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();

            if (toggle is not null)
            {
                toggle.IsChecked = false;
            }
        }

        public Settings61850View()
        {
            InitializeComponent();
            modelView = new Settings61850ModelView();
            DataContext = modelView;
        }
    }
}
