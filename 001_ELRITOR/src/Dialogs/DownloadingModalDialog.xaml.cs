/*
 * Runs a caller-supplied job on a thread-pool thread while a modal progress window owned by the
 * main window is shown, then returns the job's int result as a ProgressWindowError along with any
 * exception text. Each of the three static Show methods builds the dialog through a matching
 * private constructor, and that constructor hooks Loaded so the job starts only after the window
 * appears. The job gets a way to report progress (a plain callback, a
 * DownloadingModalProgressSink, or nothing in the indeterminate form) and a Func<bool> that turns
 * true after Escape or either button. Cancelling only sets that flag; the window closes when the
 * job returns.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Threading;

namespace ELRITOR.Dialogs
{
    /// <summary>
    /// Interaction logic for DownloadingModalDialog.xaml
    /// </summary>
    public partial class DownloadingModalDialog : Window
    {
        /// <summary>
        /// Set from the job's int return value when it completes, or to -2 when it throws; the Show
        /// methods read it after ShowDialog returns.
        /// </summary>
        private ProgressWindowErrorCode Result { get; set; }
        /// <summary>
        /// Stays null unless the job throws; then it holds a fixed prefix followed by the exception
        /// message.
        /// </summary>
        private string ErrorStr { get; set; }

        /// <summary>
        /// Blocks the caller until the dialog closes. The job gets UpdateProgress as its progress
        /// callback and IsCancellationRequested as its cancel check.
        /// </summary>
        public static ProgressWindowError ShowProgressDialog(string header, string message, Func<Action<uint, uint>, Func<bool>, int> func)
        {
            var dialog = new DownloadingModalDialog(header, message, func);
            dialog.Owner = Application.Current.MainWindow;
            dialog.ShowDialog();

            return new ProgressWindowError(dialog.Result, dialog.ErrorStr);
        }

        /// <summary>
        /// Variant whose job gets a sink that can also switch marquee mode and replace the message
        /// text while the job runs.
        /// </summary>
        public static ProgressWindowError ShowProgressDialog(string header, string message, Func<DownloadingModalProgressSink, Func<bool>, int> func)
        {
            var dialog = new DownloadingModalDialog(header, message, func);
            dialog.Owner = Application.Current.MainWindow;
            dialog.ShowDialog();

            return new ProgressWindowError(dialog.Result, dialog.ErrorStr);
        }

        /// <summary>
        /// Variant for jobs that report no progress: the bar starts indeterminate and the job gets
        /// only the cancel check.
        /// </summary>
        public static ProgressWindowError ShowIndeterminateProgressDialog(string header, string message, Func<Func<bool>, int> func)
        {
            var dialog = new DownloadingModalDialog(header, message, func);
            dialog.Owner = Application.Current.MainWindow;
            dialog.ShowDialog();

            return new ProgressWindowError(dialog.Result, dialog.ErrorStr);
        }

        /// <summary>
        /// Shared cancel flag: Cancel sets it on the UI thread and the job polls it from the worker
        /// through IsCancellationRequested.
        /// </summary>
        private readonly CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// Wraps the dialog for jobs on the worker thread. Every member marshals to the dialog's
        /// dispatcher with Invoke, so each call blocks until the UI has applied it.
        /// </summary>
        public sealed class DownloadingModalProgressSink
        {
            private readonly DownloadingModalDialog _owner;

            internal DownloadingModalProgressSink(DownloadingModalDialog owner)
            {
                _owner = owner;
            }

            /// <summary>
            /// Enabling also zeroes the bar value, so a later ReportPercent starts from empty
            /// rather than from the old percentage.
            /// </summary>
            public void SetMarquee(bool enabled)
            {
                _owner.Dispatcher.Invoke(() =>
                {
                    _owner.ProgressDownload.IsIndeterminate = enabled;
                    if (enabled) _owner.ProgressDownload.Value = 0;
                });
            }

            public void SetPhaseMessage(string text)
            {
                // Null text is ignored and the current message stays.
                if (text == null) return;
                _owner.Dispatcher.Invoke(() => _owner.TextMessage.Text = text);
            }

            /// <summary>
            /// Every call leaves marquee mode. The math is done in double so current times 100
            /// cannot overflow uint; for example 300 of 200 gives 150, which is clamped to 100, and
            /// a total of 0 gives 0.
            /// </summary>
            public void ReportPercent(uint current, uint total)
            {
                _owner.Dispatcher.Invoke(() =>
                {
                    _owner.ProgressDownload.IsIndeterminate = false;
                    var percent = total == 0 ? 0 : (current * 100.0 / total);
                    if (percent < 0) percent = 0;
                    if (percent > 100) percent = 100;
                    _owner.ProgressDownload.Value = percent;
                });
            }
        }

        /// <summary>
        /// Shared setup for the three job constructors, which all chain to this one.
        /// </summary>
        private DownloadingModalDialog(string header, string message)
        {
            InitializeComponent();

            HeaderMessage.Text = header;
            TextMessage.Text = message;
            ProgressDownload.Value = 0;
        }

        private DownloadingModalDialog(string header, string message, Func<Action<uint, uint>, Func<bool>, int> func) : this(header, message)
        {
            // Starting in Loaded rather than in the constructor means the job begins only after
            // ShowDialog has shown the window.
            this.Loaded += async (sender, e) =>
            {
                int res = await Task.Run(() =>
                {
                    try
                    {
                        // Runs on a thread-pool thread, so the UI stays responsive and progress
                        // calls must go through the dispatcher.
                        return func(UpdateProgress, IsCancellationRequested);
                    }
                    catch (Exception exc)
                    {
                        // Any exception becomes result -2, with its message kept in ErrorStr,
                        // instead of escaping the async handler.
                        ErrorStr = "Произошла ошибка: " + exc.Message;
                        return -2;
                    }
                });

                // Whatever int the job returns is cast to ProgressWindowErrorCode without a range
                // check.
                Result = (ProgressWindowErrorCode)res;

                // Closing ends ShowDialog in the static Show method, which then reads Result and
                // ErrorStr.
                this.Dispatcher.Invoke(this.Close);
            };
        }

        private DownloadingModalDialog(string header, string message, Func<DownloadingModalProgressSink, Func<bool>, int> func) : this(header, message)
        {
            this.Loaded += async (sender, e) =>
            {
                // Created on the UI thread before the job starts and handed to it.
                var sink = new DownloadingModalProgressSink(this);
                int res = await Task.Run(() =>
                {
                    try
                    {
                        return func(sink, IsCancellationRequested);
                    }
                    catch (Exception exc)
                    {
                        ErrorStr = "Произошла ошибка: " + exc.Message;
                        return -2;
                    }
                });

                Result = (ProgressWindowErrorCode)res;

                this.Dispatcher.Invoke(this.Close);
            };
        }

        private DownloadingModalDialog(string header, string message, Func<Func<bool>, int> func) : this(header, message)
        {
            // The constructor runs on the UI thread, so this Invoke runs inline.
            SetIndeterminateProgress(true);

            this.Loaded += async (sender, e) =>
            {
                int res = await Task.Run(() =>
                {
                    try
                    {
                        return func(IsCancellationRequested);
                    }
                    catch (Exception exc)
                    {
                        ErrorStr = "Произошла ошибка: " + exc.Message;
                        return -2;
                    }
                });

                Result = (ProgressWindowErrorCode)res;

                this.Dispatcher.Invoke(this.Close);
            };
        }

        public void UpdateProgress(uint current, uint total)
        {
            // Like ReportPercent, total 0 gives 0; unlike it, this does not clamp the result.
            // Example: 50 of 200 gives 25.
            this.Dispatcher.Invoke(() => ProgressDownload.Value = total == 0 ? 0 : (double)(current * 100d) / total);
        }

        public void SetIndeterminateProgress(bool indeterminate)
        {
            this.Dispatcher.Invoke(() => ProgressDownload.IsIndeterminate = indeterminate);
        }

        public bool IsCancellationRequested()
        {
            // Passed to jobs as a Func<bool>. It only reports the flag, so a job that never checks
            // it runs to completion.
            return cancellationTokenSource?.IsCancellationRequested == true;
        }

        /// <summary>
        /// Does not close the window; the job must notice the flag and return.
        /// </summary>
        private void Cancel()
        {
            cancellationTokenSource?.Cancel();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                Cancel();

        }

        /// <summary>
        /// The close button cancels like the other triggers instead of closing the window directly.
        /// </summary>
        private void CloseButtonClick(object sender, RoutedEventArgs e)
        {
            Cancel();
        }

        private void CancelButtonClick(object sender, RoutedEventArgs e)
        {
            Cancel();
        }
    }
}
