/*
 * Code-behind for the 61850 server settings page, bound to a ModuleServer61850ModelView created in
 * its constructor. Most handlers turn UI events into model-view calls: tree selection sets
 * SelectedNode, tab selection passes the chosen DataSet to CheckTreeByDataSet, and context-menu
 * items add or delete logical nodes and devices or copy data objects. Data set tabs are edited
 * directly through the LN0 node, taken as the first child of the selected logical device, for
 * removal and for duplication under a fresh numbered name. Text blocks accept string
 * drag-and-drop, and PInPoint holds integer coordinates that convert to offset WPF points.
 */
using ELRITOR.Model;
using ELRITOR.Model.CidParse.Nodes;
using ELRITOR.ModelView.AdditionalModelViews.SettingsModelViews;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ELRITOR.View.AdditionalViews.SettingsAddViews
{
    /// <summary>
    /// Integer point. The double constructor truncates by cast, so (3.7, -2.9) becomes (3, -2).
    /// </summary>
    public struct PInPoint
    {
        public int X;
        public int Y;
        public PInPoint(int x, int y)
        {
            X = x;
            Y = y;
        }
        public PInPoint(double x, double y)
        {
            X = (int)x;
            Y = (int)y;
        }
        /// <summary>
        /// Offsets are added to the stored integers, so the result can be fractional: X = 3 with
        /// xOffset 0.5 gives 3.5.
        /// </summary>
        public Point GetPoint(double xOffset = 0, double yOffet = 0)
        {
            return new Point(X + xOffset, Y + yOffet);
        }

        public Point GetPoint(Point offset)
        {
            return new Point(X + offset.X, Y + offset.Y);
        }
    }
    
    /// <summary>
    /// Логика взаимодействия для ModuleServer61850View.xaml
    /// </summary>
    public partial class ModuleServer61850View : Page
    {
        /// <summary>
        /// Text of the block under the cursor when a drag entered, restored on drag leave. One
        /// field serves every drop target, so it holds only the last block entered.
        /// </summary>
        private string _previousString;

        ModuleServer61850ModelView modelView;

        public ModuleServer61850View()
        {
            InitializeComponent();

            modelView = new ModuleServer61850ModelView();
            
            this.DataContext = modelView;
        }

        private void TextBttnDragEnter(object sender, DragEventArgs e)
        {
            TextBlock _obgAdornment = sender as TextBlock;

            if (_obgAdornment != null)
            {
                // Saved before any change so that DragLeave can put the text back if the drag
                // moves away without dropping.
                _previousString = _obgAdornment.Text;
                if (e.Data.GetDataPresent(DataFormats.StringFormat))
                {
                    string _strData = (string)e.Data.GetData(DataFormats.StringFormat);
                    // The translucent green highlight appears only for string payloads; DragLeave
                    // and TextBttnDrop reset it to transparent.
                    _obgAdornment.Background = new SolidColorBrush(Color.FromArgb(50, 127, 255, 155));
                }

            }
        }

        private void TextBttnDragLeave(object sender, DragEventArgs e)
        {
            TextBlock _obgAdornment = sender as TextBlock;

            if (_obgAdornment != null)
            {
                _obgAdornment.Background = Brushes.Transparent;
                _obgAdornment.Text = _previousString;
            }
        }

        private void TextBttnDragOver(object sender, DragEventArgs e)
        {
            // Move is the default effect; a string payload below widens it to Move or Copy.
            e.Effects = DragDropEffects.Move;

            Point p1 = this.PointToScreen(e.GetPosition(this));

            Win32Point pt;
            pt.x = (int)p1.X;
            pt.y = (int)p1.Y;

            if (e.Data.GetDataPresent(DataFormats.StringFormat))
            {
                e.Effects = DragDropEffects.Move | DragDropEffects.Copy;

            }
        }


        private void TextBttnDrop(object sender, DragEventArgs e)
        {
            // The drop takes the text payload as is; a drop without text leaves the block's text
            // unchanged.
            string _textData = (string)e.Data.GetData("Text");

            if (_textData != null)
                (sender as TextBlock).Text = _textData;
            (sender as TextBlock).Background = Brushes.Transparent;
        }



        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Delta is positive when the wheel turns away from the user, so subtracting it scrolls
            // up: at offset 500, a Delta of 120 gives 380. Marking the preview handled keeps
            // nested controls from scrolling as well.
            ScrollVert.ScrollToVerticalOffset(ScrollVert.VerticalOffset - e.Delta);
            e.Handled = true;
        }
        private void ScrollViewer_PreviewMouseWheel_1(object sender, MouseWheelEventArgs e)
        {
            // Same wheel handling, applied to ScrollVertGoose.
            ScrollVertGoose.ScrollToVerticalOffset(ScrollVertGoose.VerticalOffset - e.Delta);
            e.Handled = true;
        }

        private void TextBox_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            (sender as TextBox).ContextMenu.IsOpen = true;
            // Opening the box's context menu here and marking the event handled replaces the
            // default right-click handling.
            e.Handled = true;
        }

        private void TabItem_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Leaves the right click unhandled so that it keeps routing to the elements inside the
            // tab.
            e.Handled = false;
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (sender is MenuItem)
            {
                // The menu item's DataContext is the data set its tab is bound to; any other
                // context does nothing.
                var _dataSet = (sender as MenuItem).DataContext as DataSet;

                if (_dataSet != null)
                {
                    // The tabs show the data sets of the selected logical device's LN0; removing the
                    // bound item updates the tab list.
                    ((NodeLN0)modelView.SelectedLogicalDevice.ChildNodes[0]).DataSet.Remove(_dataSet);
                }
            }
        }
        private void DuplicateDataSet_Click(object sender, RoutedEventArgs e)
        {
            if (sender is MenuItem)
            {
                var _dataSet = (sender as MenuItem).DataContext as DataSet;

                if (_dataSet != null)
                {
                    DataSet _newDataSet = new DataSet();
                    // The new set takes its state from the source through SetState and then gets
                    // its own name below.
                    _newDataSet.SetState(_dataSet);

                    // Splits a name into a non-digit prefix and a trailing number: "DS12" gives
                    // "DS" and 12. "A1B2" fails to match because the lazy \D+? cannot span the 1,
                    // and all-digit names fail because the prefix needs at least one non-digit.
                    Match match = Regex.Match(_newDataSet.Name, @"^(\D+?)(\d+)$");

                    if (match.Success)
                    {
                        string prefix = match.Groups[1].Value;
                        int number = int.Parse(match.Groups[2].Value);
                        // Counting starts one past the source's number and climbs while
                        // IsNameIsExist returns true. Duplicating DS2 while DS3 exists yields DS4.
                        number++;
                        while (((NodeLN0)modelView.SelectedLogicalDevice.ChildNodes[0]).IsNameIsExist(prefix + number.ToString()))
                        {
                            number++;
                        }
                        _newDataSet.Name = prefix + number.ToString();
                    }
                    else
                    {
                        // Names without a trailing number get the lowest unused number appended,
                        // starting at 1.
                        string prefix = _newDataSet.Name;
                        int number = 1;
                        while (((NodeLN0)modelView.SelectedLogicalDevice.ChildNodes[0]).IsNameIsExist(prefix + number.ToString()))
                        {
                            number++;
                        }
                        _newDataSet.Name = prefix + number.ToString();
                    }

                    ((NodeLN0)modelView.SelectedLogicalDevice.ChildNodes[0]).DataSet.Add(_newDataSet);
                }
            }
        }

        private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // The selected item is cast to NodeBase, so every item bound into the tree must derive
            // from it; no selection gives null.
            modelView.SelectedNode = (NodeBase)TreeView.SelectedItem;

        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var obj = (sender as TabControl).SelectedItem;

            var dataset = obj as DataSet;

            // A selected tab that is not a DataSet, or no selection, passes null.
            modelView.CheckTreeByDataSet(dataset);
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Only the first character is tested, so e.Text must be non-empty.
            e.Handled = !char.IsDigit(e.Text, 0);
        }

        private void AddNewLogicalNode_Click(object sender, RoutedEventArgs e)
        {
            MenuItem previewMenuItem = sender as MenuItem;
            if (previewMenuItem.DataContext is NodeLD context)
            {
                // The clicked item's Header text is passed together with the logical device the
                // menu was opened on.
                modelView.AddNewLogicalNodeCommandExecuted(previewMenuItem.Header.ToString(), context);
            }
        }

        private void DeleteLogicalNode_Click(object sender, RoutedEventArgs e)
        {
            // Acts only when the menu was opened on a NodeLN; any other context is ignored.
            if ((sender as MenuItem).DataContext is NodeLN context)
            {
                modelView.DeleteLogicalNodeCommandExecuted(context);
            }
        }

        private void DeleteLogicalDevice_Click(object sender, RoutedEventArgs e)
        {
            // Acts only when the menu was opened on a NodeLD.
            if ((sender as MenuItem).DataContext is NodeLD context)
            {
                modelView.DeleteLogicalDeviceCommandExecuted(context);
            }
        }

        /// <summary>
        /// The DO a menu item was opened on; Beh and the DOs of LLN0 and LPHD1 are never copied,
        /// so for them it is null.
        /// </summary>
        private static NodeDO CopyableDO(object sender)
        {
            if (!((sender as MenuItem).DataContext is NodeDO context))
                return null;
            if (context.Name == "Beh" || context.Parent.Name == "LLN0" || context.Parent.Name == "LPHD1")
                return null;
            return context;
        }

        private void CopyOnceDO_Click(object sender, RoutedEventArgs e)
        {
            // CloneDO receives the DO itself.
            if (CopyableDO(sender) is NodeDO context)
                modelView.CloneDO(context);
        }

        private void CopyNotOnceDO_Click(object sender, RoutedEventArgs e)
        {
            // AddNewDOCommandExecuted receives the DO's name along with the DO.
            if (CopyableDO(sender) is NodeDO context)
                modelView.AddNewDOCommandExecuted(context.Name, context);
        }
    }
}
