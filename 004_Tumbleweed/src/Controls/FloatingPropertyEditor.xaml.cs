/*
 * Code-behind that loads the XAML layout and keeps the list of remote-control signals of an
 * output command in step with the command.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Tumbleweed.FunctionalElements;
using Tumbleweed.ViewModels;

namespace Tumbleweed.Controls
{
    /// <summary>
    /// Interaction logic for FloatingPropertyEditor.xaml
    /// </summary>
    public partial class FloatingPropertyEditor : UserControl
    {
        public FloatingPropertyEditor()
        {
            this.InitializeComponent();
        }

        private bool fillingSignalList;

        /// <summary>
        /// Offers the remote-control signals of the command's type and selects those it sends.
        /// </summary>
        private void OutputCommandSignals_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var listBox = (ListBox)sender;
            if (listBox.DataContext is not OutputCommand command)
                return;
            fillingSignalList = true;
            listBox.ItemsSource = SignalListViewModel.GetSignalCollectionByType(command.GetType());
            listBox.SelectedItems.Clear();
            foreach (var signal in listBox.Items.Cast<SignalListViewModel.Signal>().Where(s => command.SignalIndices.Contains(s.ElementIndex)))
                listBox.SelectedItems.Add(signal);
            fillingSignalList = false;
        }

        private void OutputCommandSignals_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var listBox = (ListBox)sender;
            if (!fillingSignalList && listBox.DataContext is OutputCommand command)
                command.UpdateSignals(listBox.SelectedItems.Cast<SignalListViewModel.Signal>());
        }
    }
}
