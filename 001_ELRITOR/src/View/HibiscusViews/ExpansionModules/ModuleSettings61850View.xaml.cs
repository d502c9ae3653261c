/*
 * Code-behind for an IEC 61850 settings page bound to ModuleSettings61850ModelView. It edits the
 * data sets under LN0 of the first logical device in the view model's SCL tree. Text blocks accept
 * dragged strings: DragEnter saves their text and highlights them, DragLeave restores the text,
 * and Drop applies the string. Context-menu items remove a data set or add a copy with a name not
 * yet used. Tree and tab selections are passed to the view model.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Text.RegularExpressions;
using ELRITOR.Model;
using Microsoft.Win32;
using System.Xml.Serialization;
using ELRITOR.ModelView.ElritorViewModels;
using ELRITOR.Dialogs;

namespace ELRITOR.View.HibiscusViews.ExpansionModules
{
    public partial class ModuleSettings61850View : Page
    {
        /// <summary>
        /// Holds the text saved at DragEnter so DragLeave can restore it. One field serves every
        /// drop target, so it holds one drag at a time.
        /// </summary>
        string _previousString;
        private ModuleSettings61850ModelView modelView;

        public ModuleSettings61850View()
        {
            InitializeComponent();
            modelView = new ModuleSettings61850ModelView();
            DataContext = modelView;
        }

        #region TextBlock Drag && Drop Methods

        private void TextBttnDragEnter(object sender, DragEventArgs e)
        {
            var txBlock = (sender) as TextBlock;
            if (txBlock == null) return;

            _previousString = txBlock.Text;

            if (e.Data.GetDataPresent(DataFormats.StringFormat))
            {
                var droppedFilePaths = e.Data.GetData(DataFormats.StringFormat) as string;

                // The translucent green highlight appears only when the drag carries string data.
                txBlock.Background = new SolidColorBrush(Color.FromArgb(50, 127, 255, 155));
            }
        }

        private void TextBttnDragLeave(object sender, DragEventArgs e)
        {
            var txBlock = (sender) as TextBlock;
            if (txBlock == null) return;

            txBlock.Background = Brushes.Transparent;
            txBlock.Text = _previousString;
        }

        private void TextBttnDragOver(object sender, DragEventArgs e)
        {
            // The effect is Move by default and widens to Copy or Move when string data is
            // present.
            e.Effects = DragDropEffects.Move;

            System.Windows.Point loc = PointToScreen(e.GetPosition(this));

            Win32Point w32Mouse = new Win32Point();
            w32Mouse.x = (int)loc.X;
            w32Mouse.y = (int)loc.Y;

            if (e.Data.GetDataPresent(DataFormats.StringFormat))
            {
                e.Effects = DragDropEffects.Copy | DragDropEffects.Move;
            }
        }

        /// <summary>
        /// Replaces the target's text with the dropped string and clears the DragEnter highlight;
        /// a drop without text leaves the text as it was. The cast assumes the handler is only
        /// attached to TextBlocks.
        /// </summary>
        private void TextBttnDrop(object sender, DragEventArgs e)
        {
            var description = (string)e.Data.GetData("Text");

            if (description != null)
                (sender as TextBlock).Text = description;
            (sender as TextBlock).Background = (SolidColorBrush)Brushes.Transparent;
        }

        private void ScrollViewer_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            // Delta is subtracted, so a forward wheel notch (positive Delta, usually 120) scrolls
            // up by 120 units. Marking the event handled stops the default scrolling from running
            // too.
            ScrollVert.ScrollToVerticalOffset(ScrollVert.VerticalOffset - e.Delta);
            e.Handled = true;
        }

        private void ScrollViewer_PreviewMouseWheel_1(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            ScrollVertGoose.ScrollToVerticalOffset(ScrollVertGoose.VerticalOffset - e.Delta);
            e.Handled = true;
        }
        #endregion

        private void TextBox_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            (sender as TextBox).ContextMenu.IsOpen = true;
            // Handling the right press opens the box's menu here and stops further processing of
            // the click.
            e.Handled = true;
        }

        private void TabItem_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Leaving the event unhandled lets the tab's right-click go on routing.
            e.Handled = false;
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            var menuItem = sender as System.Windows.Controls.MenuItem;
            if (menuItem != null)
            {
                ELRITOR.Model.DataSet ds = menuItem.DataContext as ELRITOR.Model.DataSet;
                if (ds != null)
                {
                    // Removal acts only on the data set list of LN0 in LDevice[0].
                    modelView.SCL.IED.AccessPoint.Server.LDevice[0].LN0.DataSet.Remove(ds);
                }
            }
        }

        private void DuplicateDataSet_Click(object sender, RoutedEventArgs e)
        {
            var menuItem = sender as MenuItem;
            if (menuItem != null)
            {
                DataSet dataSet = menuItem.DataContext as DataSet;
                if (dataSet != null)
                {
                    DataSet newdDataSet = new DataSet();
                    // The copy takes its state from the original through SetState before it gets a
                    // new name.
                    newdDataSet.SetState(dataSet);
                    // The pattern splits a name into a lazy non-digit prefix and trailing digits.
                    // "DS12" gives "DS" and 12, so "DS13" is tried first and the number rises
                    // while IsNameIsExist reports the name as taken. "A1B2" does not match,
                    // because it does not end in digits after a non-digit prefix.
                    Match match = Regex.Match(newdDataSet.Name, @"^(\D+?)(\d+)$");
                    if (match.Success)
                    {
                        string firstpart = match.Groups[1].Value;
                        int num = int.Parse(match.Groups[2].Value);
                        num++;
                        
                        while (modelView.SCL.IED.AccessPoint.Server.LDevice[0].LN0.IsNameIsExist(firstpart + num))
                        {
                            num++;
                        }

                        newdDataSet.Name = firstpart + num;
                    }
                    else
                    {
                        // With no trailing number a "1" is appended, so "Main" becomes "Main1";
                        // the number is raised until the name is unused.
                        string baseName = newdDataSet.Name;
                        int num = 1;
                        while (modelView.SCL.IED.AccessPoint.Server.LDevice[0].LN0.IsNameIsExist(baseName + num))
                        {
                            num++;
                        }

                        newdDataSet.Name = baseName + num;
                    }

                    // The copy goes into the same LN0 list that the name search checked.
                    modelView.SCL.IED.AccessPoint.Server.LDevice[0].LN0.DataSet.Add(newdDataSet);
                }
            }
        }

        private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // The selected tree item is cast to NodeBase before it is passed to the view model.
            modelView.SelectedNode = (ELRITOR.Model.CidParse.Nodes.NodeBase)TreeView.SelectedItem;
        }

        private void TabControl_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var tabControl = sender as System.Windows.Controls.TabControl;
            ELRITOR.Model.DataSet ds = tabControl.SelectedItem as ELRITOR.Model.DataSet;
            // ds is null when the selected tab item is not a DataSet, and it is passed on as it
            // is.
            modelView.CheckTreeByDataSet(ds);
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Only the first character of the typed text is tested for being a digit.
            e.Handled = !char.IsDigit(e.Text, 0);
        }
    }
}
