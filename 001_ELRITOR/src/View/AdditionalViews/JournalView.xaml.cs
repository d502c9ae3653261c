/*
 * Shows a journal grid that loads further log records in chunks as the user scrolls near its
 * bottom. When the grid loads, its inner ScrollViewer is found by a depth-first visual tree search
 * and its ScrollChanged event is hooked. The handler starts JournalViewModel.GetAnotherLogsAsync
 * only when several conditions all hold: the view is within 15 units of the bottom, the log is not
 * fully downloaded, the model is not offline and no load is running. The continuation runs on the
 * UI context, clears the flag and re-checks the position, so a batch too small to fill the view
 * pulls the next one.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ELRITOR.Model.AdditionalModels;
using ELRITOR.ModelView.AdditionalModelViews;

namespace ELRITOR.View.AdditionalViews
{
    /// <summary>
    /// Логика взаимодействия для JournalView.xaml
    /// </summary>
    public partial class JournalView : Page
    {
        public JournalViewModel viewModel;

        private bool _isLoadingMoreLogs = false;
        /// <summary>
        /// Number of records requested per scroll-triggered load.
        /// </summary>
        private const uint recordsForDownload = 10;

        public JournalView()
        {
            InitializeComponent();
            viewModel = new JournalViewModel();
            DataContext = viewModel;
        }

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // The ScrollableHeight != 0 check skips grids that do not scroll yet. For example,
            // with ScrollableHeight 400 and VerticalOffset 390, the gap is 10, which is below 15,
            // so a load starts.
            if (sender is ScrollViewer scrollViewer && scrollViewer.ScrollableHeight - scrollViewer.VerticalOffset < 15 && scrollViewer.ScrollableHeight != 0 && !viewModel.FullLogDownloaded && !viewModel.model.IsOffline && !_isLoadingMoreLogs)
            {
                _isLoadingMoreLogs = true;

                viewModel.GetAnotherLogsAsync(recordsForDownload).ContinueWith(task =>
                {
                    _isLoadingMoreLogs = false;

                    if (scrollViewer.ScrollableHeight - scrollViewer.VerticalOffset < 15)
                        ScrollViewer_ScrollChanged(sender, e);
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        /// <summary>
        /// Returns the first ScrollViewer found depth-first, which may be depObj itself. It returns
        /// null when the tree has none.
        /// </summary>
        private ScrollViewer GetScrollViewer(DependencyObject depObj)
        {
            if (depObj is ScrollViewer)
                return (ScrollViewer)depObj;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(depObj, i);

                var result = GetScrollViewer(child);
                if (result != null)
                    return result;
            }
            return null;
        }

        private void DataGridMonitoring_Loaded(object sender, RoutedEventArgs e)
        {
            var scrollViewer = GetScrollViewer(DataGridMonitoring);
            if (scrollViewer != null)
            {
                // Removing the handler before adding it keeps one subscription, even if Loaded
                // fires again.
                scrollViewer.ScrollChanged -= ScrollViewer_ScrollChanged;
                scrollViewer.ScrollChanged += ScrollViewer_ScrollChanged;
            }
        }
    }
}
