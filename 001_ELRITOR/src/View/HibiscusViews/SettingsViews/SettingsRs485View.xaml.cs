/*
 * Code-behind for the serial-line settings page. It creates SettingsRs485ModelView as the data
 * context and subscribes to its two flash events, which it turns into red colour pulses on a
 * progress bar or a text box. Keystroke handlers filter input. Focus-loss and text-change handlers
 * pass each box with its own bounds to Constants range checks. A protocol ComboBox handler asks
 * the view model to approve a switch and restores the old item if the view model refuses. The page
 * also keeps a header ScrollViewer aligned horizontally with the body and nudges both when the
 * ports tab is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ELRITOR.Helpers;
using ELRITOR.Model.HibiscusModels;
using ELRITOR.ModelView;

namespace ELRITOR.View.HibiscusViews.SettingsViews
{
    /// <summary>
    /// Логика взаимодействия для SettingsRs485View.xaml
    /// </summary>
    public partial class SettingsRs485View : Page
    {
        /// <summary>
        /// Public so other code can reach the same instance that serves as DataContext; assigning a
        /// new object to this field would not change DataContext or move the event subscriptions.
        /// </summary>
        public SettingsRs485ModelView modelView;
        /// <summary>
        /// Matches any run of characters other than digits and commas; TextBox_PreviewTextInput_1
        /// uses it, so "5" or "," is accepted and "a" or ";" is blocked.
        /// </summary>
        Regex regex = new Regex("[^0-9,]+"); 
        public SettingsRs485View()
        {
            InitializeComponent();
            modelView = new SettingsRs485ModelView();
            DataContext = modelView;
            // The view model picks the progress bar to flash by an int code; FlashProggressBars
            // maps the codes.
            modelView.FlashProggress += FlashProggressBars;
            // Text box flashes are requested by passing the control itself, which goes straight to
            // the TextBox overload of FlashTextBoxBorder.
            modelView.FlashTextBox += ModelView_FlashTextBox;
        }

        private void ModelView_FlashTextBox(TextBox obj)
        {
            FlashTextBoxBorder(obj);
        }
        private void ScanButtonClick(object sender, RoutedEventArgs e)
        {
        }
        private void AddDeviceManually(object sender, RoutedEventArgs e)
        {
            modelView.AddNewDeviceToConfig();
        }

        private void StartScan_BttnClick(object sender, RoutedEventArgs e)
        {
            // The toggle's state is the view model's IsSearchOnPortsStart: the command starts or stops the
            // search accordingly; offline, no search runs and the toggle goes back.
            if (modelView.ScanPortsCommand.CanExecute(null))
                modelView.ScanPortsCommand.Execute(null);
            else
                modelView.IsSearchOnPortsStart = false;
        }
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {

            // Only the first character of the composed text is tested: "7" is accepted and "x" is
            // blocked.
            e.Handled = !char.IsDigit(e.Text, 0);
        }
        private void NumberBitTextChanged(object sender, RoutedEventArgs e)
        {
            // The bit number range is fixed at 0 to 15 here instead of coming from Constants.
            Constants.CheckForRangeInt(sender, 0, 15);
        }
        private void AddressModbusTextChanged(object sender, RoutedEventArgs e)
        {
            Constants.CheckForRangeInt(sender, Constants.ModbusAddressMin, Constants.ModbusAddressMax);
        }
        private void ConfirmationTimeoutTextChanged(object sender, RoutedEventArgs e)
        {
            Constants.CheckForRangeInt(sender, Constants.ConfirmationTimeoutMin, Constants.ConfirmationTimeoutMax);
        }
        private void RetransmissionTimeoutTextChanged(object sender, RoutedEventArgs e)
        {
            Constants.CheckForRangeInt(sender, Constants.RetransmissionTimeoutMin, Constants.RetransmissionTimeoutMax);
        }
        private void SessionBreakTimeoutTextChanged(object sender, RoutedEventArgs e)
        {
            Constants.CheckForRangeInt(sender, Constants.SessionBreakTimeoutMin, Constants.SessionBreakTimeoutMax);
        }

        private void ExpectedSyncTimeTextChanged(object sender, RoutedEventArgs e)
        {
            Constants.CheckForRangeInt(sender, Constants.ExpectedSyncTimeMin, Constants.ExpectedSyncTimeMax);
        }
        private void IOAGeneralAddressTextChanged(object sender, RoutedEventArgs e)
        {
            Constants.CheckForRangeInt(sender, Constants.IOAGeneralAddressMin, Constants.IOAGeneralAddressMax);
        }

        private void TextBox_PreviewTextInput_1(object sender, TextCompositionEventArgs e)
        {
            // Blocks the input when the regex finds any character that is neither a digit nor a
            // comma.
            e.Handled = regex.IsMatch(e.Text);
        }
        /// <summary>
        /// Code 0 flashes the devices bar, 1 TS, 2 TI and 3 TU; any other value, such as 4 or -1,
        /// does nothing, since the default case only breaks.
        /// </summary>
        public void FlashProggressBars(int type)
        {
            switch (type)
            {
                default:
                    break;
                case 0:
                    FlashTextBoxBorder(ProggressDevices);
                    break;
                case 1:
                    FlashTextBoxBorder(ProggressTS);
                    break;
                case 2:
                    FlashTextBoxBorder(ProggressTI);
                    break;
                case 3:
                    FlashTextBoxBorder(ProggressTU);
                    break;
            }
        }
        /// <summary>
        /// Pulses a progress bar's foreground; it returns with no effect if the bar is null or its
        /// foreground is not a SolidColorBrush, such as a gradient.
        /// </summary>
        void FlashTextBoxBorder(System.Windows.Controls.ProgressBar tb)
        {
            if (tb == null)
                return;

            if (!(tb.Foreground is SolidColorBrush originalBrush))
                return;

            // Создаем новый кисти с копией цвета, чтобы анимация работала отдельно на каждом
            SolidColorBrush animatedBrush = new SolidColorBrush(originalBrush.Color);
            // The copy is put on the control before it is animated, so a shared or frozen brush
            // (animating a frozen brush throws in WPF) is never touched.
            tb.Foreground = animatedBrush;

            // Each pass takes 300 ms to red and 300 ms back, repeated 5 times, which is about 3
            // seconds; it ends on the starting colour because the reversed pass finishes at From.
            var animation = new ColorAnimation
            {
                From = originalBrush.Color,
                To = Colors.Red,
                Duration = TimeSpan.FromMilliseconds(300),
                AutoReverse = true,
                RepeatBehavior = new RepeatBehavior(5)
            };

            animatedBrush.BeginAnimation(SolidColorBrush.ColorProperty, animation);
        }
        /// <summary>
        /// Same pulse as the progress bar overload, applied to the border brush, with the same
        /// early exits for null or a non-solid brush.
        /// </summary>
        void FlashTextBoxBorder(TextBox tb)
        {
            if (tb == null)
                return;

            if (!(tb.BorderBrush is SolidColorBrush originalBrush))
                return;

            // Создаем новый кисти с копией цвета, чтобы анимация работала отдельно на каждом
            SolidColorBrush animatedBrush = new SolidColorBrush(originalBrush.Color);
            tb.BorderBrush = animatedBrush;

            var animation = new ColorAnimation
            {
                From = originalBrush.Color,
                To = Colors.Red,
                Duration = TimeSpan.FromMilliseconds(300),
                AutoReverse = true,
                RepeatBehavior = new RepeatBehavior(5)
            };

            animatedBrush.BeginAnimation(SolidColorBrush.ColorProperty, animation);
        }
        /// <summary>
        /// The protocol is compared by DisplayName. The instance comes from the row's
        /// SerialLinesConfig, or is 0 if the row's context is something else or null. A selection
        /// that replaces nothing is not validated.
        /// </summary>
        private void Protocol_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var box = (ComboBox)sender;
            object addedItem = e.AddedItems.Count > 0 ? e.AddedItems[0] : null;
            object removedItems = e.RemovedItems.Count > 0 ? e.RemovedItems[0] : null;

            byte instance = (box.DataContext as DeviceConfiguration.Sections.SerialLinesConfig)?.InstanceNumber ?? 0;
            if (removedItems == null)
                return;

            if (addedItem is TypeAndValue newValue)
            {
                if (removedItems is TypeAndValue oldValue)
                {
                    if (!modelView.TryChangeProtocol(oldValue.DisplayName, newValue.DisplayName, instance))
                    {
                        // The handler is detached while the old item is restored; otherwise
                        // setting SelectedItem would re-enter this method and ask
                        // TryChangeProtocol about the revert.
                        box.SelectionChanged -= Protocol_SelectionChanged;
                        box.SelectedItem = removedItems;
                        box.SelectionChanged += Protocol_SelectionChanged;
                    }
                    // Runs whether the change was accepted or reverted, so ports and ranges are
                    // refreshed in both cases.
                    modelView.UpdateDataPortsAndRange();
                }
            }

        }
        /// <summary>
        /// Builds the text the box would hold after this input, with any selected text replaced,
        /// and blocks the input unless that result passes IsValidFormattedText.
        /// </summary>
        private void TextBoxRange_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var tb = (TextBox)sender;
            string currentText = tb.Text;

            // Симулируем ввод без изменения текущего текста
            string newText;
            if (tb.SelectionLength > 0)
            {
                newText = currentText.Remove(tb.SelectionStart, tb.SelectionLength);
                newText = newText.Insert(tb.SelectionStart, e.Text);
            }
            else
            {
                // With no selection the text is inserted at the caret: text "10" with the caret at
                // 2 and "-" typed gives "10-".
                newText = currentText.Insert(tb.SelectionStart, e.Text);
            }

            // Проверяем, подходит ли новый текст под формат
            e.Handled = !IsValidFormattedText(newText);
        }
        /// <summary>
        /// Accepts at most one dash, where each side is empty or an integer from 1 to 65535. "" and
        /// "-" pass because empty parts are skipped; "1-70000", "0" and "1-2-3" fail.
        /// </summary>
        bool IsValidFormattedText(string text)
        {
            // Разрешим пустое значение, тире или 1-2 числа
            var parts = text.Split('-');
            if (parts.Length > 2) return false;

            foreach (var part in parts)
            {
                if (string.IsNullOrEmpty(part))
                    continue;

                if (!int.TryParse(part, out int val) || val < 1 || val > 65535)
                    return false;
            }

            return true;
        }
        bool IsValidInput(string input)
        {
            return input.All(c => (char.IsDigit(c) || c == '-'));
        }

        /// <summary>
        /// This works alongside TextBoxRange_PreviewTextInput, which also rejects a second dash
        /// through the parts count, but here the key press itself is stopped for either minus key.
        /// </summary>
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Проверяем, если пользователь пытается добавить второй знак "-"
            if (e.Key == Key.OemMinus || e.Key == Key.Subtract)
            {
                if (((TextBox)sender).Text.Contains('-'))
                {
                    e.Handled = true;  // Игнорируем нажатие, если уже есть минус
                }
            }
        }
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void TextBox_NumGroupValidate(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !InputValidation.IsValidateNum(e.Text);
        }

        /// <summary>
        /// Uses the Modbus address bounds, the same pair as AddressModbusTextChanged.
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            Constants.CheckForRangeInt(sender, Constants.ModbusAddressMin, Constants.ModbusAddressMax);
        }

        /// <summary>
        /// The transition delay is checked against the general Timeout bounds, not a pair of its
        /// own.
        /// </summary>
        private void TransitionDelay_LostFocus(object sender, RoutedEventArgs e)
        {
            Constants.CheckForRangeInt(sender, Constants.TimeoutMin, Constants.TimeoutMax);
        }

        private void ResponseTimeout_LostFocus(object sender, RoutedEventArgs e)
        {
            Constants.CheckForRangeInt(sender, Constants.ResponseTimeoutMin, Constants.ResponseTimeoutMax);
        }

        private void Period_LostFocus(object sender, RoutedEventArgs e)
        {
            Constants.CheckForRangeInt(sender, Constants.CyclicAndBackPeriodMin, Constants.CyclicAndBackPeriodMax);
        }

        private void Port_LostFocus(object sender, RoutedEventArgs e)
        {
            Constants.CheckForRangeInt(sender, Constants.PortMin, Constants.PortMax);
        }

        private void AddressLevel_LostFocus(object sender, RoutedEventArgs e)
        {
            Constants.CheckForRangeInt(sender, Constants.AddressMin, Constants.AddressMax);
        }

        /// <summary>
        /// Uses the same bounds as ConfirmationTimeoutTextChanged; TimeoutLost and SyncTimeAwait
        /// below likewise share their pairs with SessionBreakTimeoutTextChanged and
        /// ExpectedSyncTimeTextChanged.
        /// </summary>
        private void TimeoutAccept_LostFocus(object sender, RoutedEventArgs e)
        {
            Constants.CheckForRangeInt(sender, Constants.ConfirmationTimeoutMin, Constants.ConfirmationTimeoutMax);
        }

        private void TimeoutLost_LostFocus(object sender, RoutedEventArgs e)
        {
            Constants.CheckForRangeInt(sender, Constants.SessionBreakTimeoutMin, Constants.SessionBreakTimeoutMax);
        }

        private void SyncTimeAwait_LostFocus(object sender, RoutedEventArgs e)
        {
            Constants.CheckForRangeInt(sender, Constants.ExpectedSyncTimeMin, Constants.ExpectedSyncTimeMax);
        }

        /// <summary>
        /// Asks the view model to rebuild the device object list after the filter toggle changes.
        /// </summary>
        private void TggleFilterDevice_Click(object sender, RoutedEventArgs e)
        {
            modelView.UpdateListObjectsDevice();
        }

        /// <summary>
        /// Makes HeaderSV follow BodySV's horizontal offset so the header columns line up with the
        /// body; purely vertical scrolling leaves HorizontalChange at 0 and is ignored.
        /// </summary>
        private void BodySV_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (e.HorizontalChange != 0)
            {
                HeaderSV.ScrollToHorizontalOffset(e.HorizontalOffset);
            }
        }
        /// <summary>
        /// SelectionChanged bubbles up from inner selectors too, so any selection change made while
        /// the ports tab is selected also triggers a nudge.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (PortsTab.IsSelected)
                NudgeScroll();
        }
        /// <summary>
        /// The outer call waits until layout of the newly shown tab is done (Loaded priority),
        /// moves both viewers 1 px right, and the inner call at Render priority moves them back,
        /// for example 40 to 41 to 40. The body's move also raises BodySV_ScrollChanged, which
        /// re-syncs the header.
        /// </summary>
        private void NudgeScroll()
        {
            // Дадим WPF обработать layout после показа
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Если HeaderSV или BodySV - это null, сразу выходим

                if (HeaderSV == null && BodySV == null)
                    return;

                // Сохраняем текущие скроллы
                double headerH = HeaderSV?.HorizontalOffset ?? 0;
                // A missing viewer counts as offset 0, and the null-conditional calls below skip
                // it, so the other viewer is still nudged.
                double bodyH = BodySV?.HorizontalOffset ?? 0;

                // Смещаем на 1 пиксель
                HeaderSV?.ScrollToHorizontalOffset(headerH + 1);
                BodySV?.ScrollToHorizontalOffset(bodyH + 1);

                // Возвращаем обратно после рендера
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // These restore the offsets captured before the nudge, not the values current
                    // when this runs.
                    HeaderSV?.ScrollToHorizontalOffset(headerH);
                    BodySV?.ScrollToHorizontalOffset(bodyH);
                }), System.Windows.Threading.DispatcherPriority.Render);

            }), System.Windows.Threading.DispatcherPriority.Loaded);
        }
    }
}
