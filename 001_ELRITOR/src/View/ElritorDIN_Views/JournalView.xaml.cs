/*
 * Hosts the journal page. Its JournalViewModel is created in the constructor, set as the
 * DataContext and exposed as a public field, so the workspace page can read isFirstLogsDownloaded
 * and call LoadLog.
 */
using ELRITOR.Model.ElritorDIN_Models;
using ELRITOR.ModelView.ElritorDINViewModels;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;

namespace ELRITOR.View.ElritorDIN_Views
{
    /// <summary>
    /// Логика взаимодействия для JournalView.xaml
    /// </summary>
    public partial class JournalView : Page
    {
        public JournalViewModel viewModel;
        public JournalView()
        {
            InitializeComponent();
            viewModel = new JournalViewModel();
            this.DataContext = viewModel;
        }

        /// <summary>
        /// Depth-first search of the visual tree. Returns depObj itself if it is a ScrollViewer;
        /// otherwise returns the first ScrollViewer found among its descendants in child order, or
        /// null if there is none.
        /// </summary>
        private ScrollViewer GetScrollViewer(DependencyObject depObj)
        {
            if (depObj is ScrollViewer) return depObj as ScrollViewer;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                var child = VisualTreeHelper.GetChild(depObj, i);

                var result = GetScrollViewer(child);
                if (result == null)
                    continue;
                else
                    return result;
            }

            return null;
        }

        private void DataGridMonitoring_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }

}
