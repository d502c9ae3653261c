/*
 * Code-behind for the device settings page. It creates the DeviceModelView, binds it as
 * DataContext and passes UI events on to it. Numeric fields are range-checked through
 * Constants.CheckForRangeInt, and key filters reject characters outside each field's allowed set.
 * Once the monitoring grid has loaded, its inner ScrollViewer is hooked so that scrolling near the
 * bottom requests the next batch of log records. Firmware upload runs only over Ethernet: normally
 * only after a version comparison, and with Ctrl held without one.
 */
using ELRITOR.Dialogs;
using ELRITOR.Helpers;
using ELRITOR.Model;
using ELRITOR.ModelView.ElritorViewModels;
using Microsoft.Win32;
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ELRITOR.View.HibiscusViews
{
    /// <summary>
    /// Логика взаимодействия для DeviceView.xaml
    /// </summary>
    public partial class DeviceView : Page
    {
        private DeviceModelView deviceModelView;
        /// <summary>
        /// Set while a log batch request is in flight, so the many ScrollChanged events raised
        /// during one request do not start overlapping downloads. It is cleared in the continuation
        /// on the UI thread.
        /// </summary>
        private bool _isLoadingMoreLogs = false;

        /// <summary>
        /// Number of log records requested for each scroll-triggered batch.
        /// </summary>
        private const uint recordsForDownload = 10;

        public DeviceModelView DeviceModelView
        {
            get { return deviceModelView; }
            set { deviceModelView = value; }
        }

        public DeviceView()
        {
            InitializeComponent();

            // The handlers below dereference DeviceModelView and its model, so they depend on this
            // being assigned before any event can fire.
            DeviceModelView = new DeviceModelView();
            DataContext = DeviceModelView;
        }

        /// <summary>
        /// These range handlers differ only in the min/max pair from Constants that they pass with
        /// the sender control to CheckForRangeInt.
        /// </summary>
        private void AwaitSyncTimeTextChanged(object sender, RoutedEventArgs e)
        {
            Constants.CheckForRangeInt(sender, Constants.AwaitTimeSyncMin, Constants.AwaitTimeSyncMax);
        }

        private void ImpulseChanged(object sender, RoutedEventArgs e)
        {
            Constants.CheckForRangeInt(sender, Constants.ImpulseMin, Constants.ImpulseMax);
        }

        private void ShiftChanged(object sender, RoutedEventArgs e)
        {
            Constants.CheckForRangeInt(sender, Constants.ShiftMin, Constants.ShiftMax);
        }

        private void SyncTimeSntpChanged(object sender, RoutedEventArgs e)
        {
            Constants.CheckForRangeInt(sender, Constants.SyncTimeSNTPMin, Constants.SyncTimeSNTPMax);
        }

        // Обработчик события ScrollChanged

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Other senders are ignored, because the offset arithmetic needs a ScrollViewer.
            ScrollViewer scrollViewer = sender as ScrollViewer;
            if (scrollViewer == null)
            {
                return;
            };
            // Проверяем, достиг ли пользователь конца списка
            bool isAtBottom = (scrollViewer.ScrollableHeight - scrollViewer.VerticalOffset < 15) && scrollViewer.ScrollableHeight != 0;

            // Bottom means less than 15 scroll units left; for example, ScrollableHeight 200 and
            // VerticalOffset 190 give 10, which counts. ScrollableHeight 0 (content fits, nothing
            // to scroll) never counts. Loading is also skipped once the full log is downloaded,
            // while offline, or while a request is pending.
            if (isAtBottom && !DeviceModelView.FullLogDownloaded && !DeviceModelView.model.IsOffline && !_isLoadingMoreLogs)
            {
                _isLoadingMoreLogs = true;
                // The continuation runs on the captured UI context, so this handler must be
                // entered on the UI thread. It runs however the task ends, so the flag is always
                // released.
                DeviceModelView.GetAnotherLogsAsync(recordsForDownload).ContinueWith((x)=> { _isLoadingMoreLogs = false;
                    // If the new rows still leave the view near the bottom, for example because
                    // the batch was too small to fill it, the handler calls itself to fetch
                    // another batch. This repeats until the log is complete or the view is no
                    // longer at the bottom.
                    if (scrollViewer.ScrollableHeight - scrollViewer.VerticalOffset < 15)
                    {
                        ScrollViewer_ScrollChanged(sender, e);
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }


        }

        // Метод для рекурсивного поиска ScrollViewer

        private ScrollViewer GetScrollViewer(DependencyObject depObj)
        {
            // Depth-first walk of the visual tree that returns the first ScrollViewer found, or
            // null if there is none.
            if (depObj is ScrollViewer)
                return depObj as ScrollViewer;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                var result = GetScrollViewer(child);
                if (result != null)
                    return result;
            }

            return null;
        }

        // Метод для подписки на ScrollChanged после загрузки DataGrid

        private void DataGridMonitoring_Loaded(object sender, RoutedEventArgs e)
        {
            // Called from Loaded because the grid's template visuals, including its ScrollViewer,
            // exist only after layout. If none is found, log paging is simply not wired.
            ScrollViewer scrollViewer = GetScrollViewer(DataGridMonitoring);
            if (scrollViewer != null)
            {
                scrollViewer.ScrollChanged -= ScrollViewer_ScrollChanged;
                scrollViewer.ScrollChanged += ScrollViewer_ScrollChanged;
            }
        }

        private void AddressModbusTextChanged(object sender, RoutedEventArgs e)
        {
            Constants.CheckForRangeInt(sender, Constants.ModbusAddressMin, Constants.ModbusAddressMax);
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marks the input handled, and so rejected, when the typed text has any character
            // other than a digit or ':', matching the HH:mm:ss format checked on focus loss.
            Regex regex = new Regex(@"[^0-9:]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void TextBoxTimeZone_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Time-zone entry allows digits plus '+' and '-'; the '-' at the end of the class is
            // literal.
            Regex regex = new Regex(@"[^0-9+-]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Copies the value of the entry at index 3 of FCandCSettingsList, cast to byte, into
            // DevInfo.GsmModule.
            this.deviceModelView.model.DevInfo.GsmModule = (byte)this.deviceModelView.model.FCandCModel.FCandCSettingsList[3].Value;
        }

        private void TextBox_PreviewNumInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex(@"[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void TextBox_LostFocus_CountWrongPass(object sender, RoutedEventArgs e)
        {
            Constants.CheckForRangeInt(sender, Constants.CountWrongPassMin, Constants.CountWrongPassMax);
        }
        private void TextBox_LostFocus_TimeOutSession(object sender, RoutedEventArgs e)
        {
            Constants.CheckForRangeInt(sender, Constants.TimeoutSessionMin, Constants.TimeoutSessionMax);
        }

        private void ComboBox_Selected(object sender, RoutedEventArgs e)
        {
            
        }

        private void ComboBox_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            DeviceModelView.SyncSettings.UpdateData();
        }

        ///<summary> 
        ///При нажатии CTRL + ЛКМ откроется диалог,
        /// по которому можно выбрать файл(SWU) не обращаясь к серверу.
        ///</summary>
        private void TextBlock_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Equality with Control means Ctrl+Shift or other combinations do not open the dialog.
            if (Keyboard.Modifiers != ModifierKeys.Control)
                return;

            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "SWU (*.swu)|*.swu";

            bool? isSelected = openFileDialog.ShowDialog();

            if (isSelected == true)
            {
                // The chosen file's path goes through FileConfiguration with ChooseFromPC. Its
                // versions are loaded, and then the view model reruns its comparison against the
                // device.
                string path = new FileConfiguration(openFileDialog.FileName, DialogResultCode.ChooseFromPC).path;
                DeviceModelView.model.FrimwareBase.UpdateVersions(path);
                DeviceModelView.CheckVersionsOnGreater();
            }
        }

        /// <summary>
        /// Начинает процесс прошивки, если версия CP или KM > чем на устройстве
        /// </summary>
        /// <remarks>
        /// Прошивка возможна только при подключении по Ethernet,
        /// при зажатом CTRL прошивка начинается без сравнения версий
        /// </remarks>
        private void StartUploadFrimware(object sender, RoutedEventArgs e)
        {
            // The Ethernet check comes first, so holding Ctrl cannot bypass it.
            if (deviceModelView.model.TypeConnection != TypeConnections.Ethernet)
            {
                ErrorModalDialog.ShowErrorMessage("Обновление прошивки возможно только при подключении по Ethernet");
                return;
            }
            if (Keyboard.Modifiers != ModifierKeys.Control)
            {
                // Without Ctrl, upload starts only if either the CP or the KM version is greater;
                // otherwise the user is told that the versions match.
                if (deviceModelView.IsVersionCPGreater || deviceModelView.IsVersionKMGreater)
                {
                    deviceModelView.OnStartUploadFirmwareCommand(null);
                }
                else
                {
                    ErrorModalDialog.ShowErrorMessage("Версии идентичны");
                }
                return;
            }
            deviceModelView.OnStartUploadFirmwareCommand(null);
        }


        /// <summary>
        /// При нажатии на вкладку "Часы реального времени" выполнится код
        /// </summary>
        private void TabItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Passes index 1 to the access check, then selects tab 1 explicitly.
            deviceModelView.OnCheckForAccessCommandExecuted(1);
            tabControl.SelectedIndex = 1;
        }

        /// <summary>
        /// При потере фокуса TextBox проверяется, что строка является валидным временем.
        /// Если это не так, то граница будет мигать красным:
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            DateTime result;
            // The exact invariant-culture format needs two-digit 24-hour fields: "09:05:00"
            // passes, while "9:05:00" and "25:00:00" fail and flash. The text itself is never
            // changed.
            if (sender is TextBox textBox && !DateTime.TryParseExact(textBox.Text, "HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
            {
                FlashTextBoxBorder(textBox);
            }
        }

        /// <summary>
        /// При вызове анимирует границу элемента, мигая красным цветом
        /// </summary>
        /// <param name="tb"></param>
        private void FlashTextBoxBorder(TextBox tb)
        {
            if (tb == null) return;

            var originalBrush = tb.BorderBrush as SolidColorBrush;
            // Only solid-colour borders are animated; any other brush type is left as it is.
            if (originalBrush == null) return;

            // A fresh copy is animated and assigned, so the original brush object is never
            // modified even if other elements use it.
            var flashBrush = new SolidColorBrush(originalBrush.Color);
            tb.BorderBrush = flashBrush;

            // Each cycle goes to red over 300 ms and back over 300 ms, repeated twice, for about
            // 1.2 s in total. With AutoReverse the final held colour is the original one.
            var colorAnim = new ColorAnimation
            {
                From = originalBrush.Color,
                To = Colors.Red,
                Duration = TimeSpan.FromMilliseconds(300),
                AutoReverse = true,
                RepeatBehavior = new RepeatBehavior(2)
            };

            flashBrush.BeginAnimation(SolidColorBrush.ColorProperty, colorAnim);
        }
    }
}
