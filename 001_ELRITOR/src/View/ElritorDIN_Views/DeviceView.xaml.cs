/*
 * Code-behind for a WPF page that creates a DeviceModelView in its constructor and binds to it.
 * Its handlers check or filter text entry, pass selection and click events to that view model, and
 * start firmware upload. Lost-focus handlers pass per-field min/max pairs to
 * Constants.CheckForRangeInt. PreviewTextInput handlers use a regex to reject typed characters
 * before they reach the TextBox. Firmware upload needs an Ethernet connection; without Ctrl it
 * also needs the view model to report a greater CP or KM version. A Ctrl+click on a text block
 * loads an .swu package into the view model.
 */
using ELRITOR.Dialogs;
using ELRITOR.Helpers;
using ELRITOR.Model;
using ELRITOR.ModelView;
using ELRITOR.ModelView.ElritorDINViewModels;
using Microsoft.Win32;
using NLog;
using System;
using System.Globalization;
using System.IO.Ports;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace ELRITOR.View.ElritorDIN_Views
{
    /// <summary>
    /// Логика взаимодействия для DeviceView.xaml
    /// </summary>
    public partial class DeviceView : Page
    {
        /// <summary>
        /// The property has no logic of its own, so code that uses this field and code that uses
        /// the property reach the same view model.
        /// </summary>
        private DeviceModelView deviceModelView;
        public DeviceModelView DeviceModelView 
        { 
            get => deviceModelView; 
            set => deviceModelView = value; 
        }

        public DeviceView()
        {
            InitializeComponent();
            // The view model is created before it becomes the DataContext, so bindings resolve
            // against it from the first layout.
            DeviceModelView = new DeviceModelView();
            DataContext = DeviceModelView;
        }

        private void AwaitSyncTimeTextChanged(object sender, RoutedEventArgs e)
        {
            // The sender is passed on unchanged, so one helper serves every range-checked box and
            // each handler supplies only its own bounds.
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

        private void AddressModbusTextChanged(object sender, RoutedEventArgs e)
        {
            Constants.CheckForRangeInt(sender, Constants.ModbusAddressMin, Constants.ModbusAddressMax);
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The pattern matches any run of characters other than digits and ':'. If the typed
            // text holds such a character, the input is cancelled, so "12:3" gets through and "a"
            // is dropped.
            Regex regex = new Regex("[^0-9:]+");
            e.Handled = regex.IsMatch(e.Text);
        }
        private void TextBoxTimeZone_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Only digits, '+' and '-' are let through, which allows offsets such as "+3" or
            // "-05".
            Regex regex = new Regex("[^0-9+-]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;
            if (comboBox == null)
                return;

            // Any change of selection in a ComboBox wired to this handler makes the view model
            // rebuild the base module type; the null check only guards the cast.
            DeviceModelView.RebuildBaseModuleType();
        }

        private void TextBox_PreviewNumInput(object sender, TextCompositionEventArgs e)
        {
            // Only digits get through, so signs and separators are refused here.
            Regex regex = new Regex("[^0-9]+");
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

        }

        /// <summary>
        /// Ctrl+click only: picks an .swu file, reads its versions and compares them with the
        /// device's.
        /// </summary>
        private void TextBlock_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The modifier test is an exact match, so Ctrl+Shift+click does nothing.
            if (Keyboard.Modifiers != ModifierKeys.Control)
                return;

            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "SWU (*.swu)|*.swu";
            if (openFileDialog.ShowDialog() != true)
                return;

            // Only the path field of the FileConfiguration built from the chosen file is passed
            // on.
            string file = new FileConfiguration(openFileDialog.FileName, DialogResultCode.ChooseFromPC).path;

            DeviceModelView.SetFirmwarePackage(file);
        }

        private void StartUploadFrimware(object sender, RoutedEventArgs e)
        {
            // The connection check comes before the modifier test, so Ctrl cannot bypass it.
            if(deviceModelView.model.TypeConnection != TypeConnections.Ethernet)
            {
                ErrorModalDialog.ShowErrorMessage("Обновление прошивки возможно только при подключении по Ethernet");
                return;
            }    

            if (Keyboard.Modifiers != ModifierKeys.Control)
            {
                // A plain click uploads only when the CP or the KM version flag is set; otherwise
                // the user is told the versions are identical.
                if (deviceModelView.IsVersionCPGreater || deviceModelView.IsVersionKMGreater)
                {
                    deviceModelView.OnStartUploadFirmwareCommand(null);
                }
                else
                {
                    ErrorModalDialog.ShowErrorMessage("Версии идентичны");
                }
            }
            else
            {
                // With Ctrl held the version comparison is skipped and the upload starts anyway.
                deviceModelView.OnStartUploadFirmwareCommand(null);
            }
        }

        private void TabItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The view model's access check runs before the tab switch; both use the value 1.
            deviceModelView.OnCheckForAccessCommandExecuted(1);
            tabControl.SelectedIndex = 1;
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if(sender is TextBox textBox)
            {
                // The text must match "HH:mm:ss" exactly, so "12:30" (no seconds) and "25:00:00"
                // (hour out of range) both fail and flash.
                if(DateTime.TryParseExact(textBox.Text,"HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var dt))
                {
                    return;
                }
                else
                {
                    // The flash only signals the error; the text is left as typed.
                    FlashTextBoxBorder(textBox);
                }
            }    
        }

        private void FlashTextBoxBorder(TextBox tb)
        {
            if (tb == null) return;
            var original = tb.BorderBrush as SolidColorBrush;
            // Only SolidColorBrush borders can be flashed; any other brush makes the method return
            // without effect.
            if (original == null) return;

            // Клонируем кисть, чтобы не трогать исходный ресурс
            var clone = new SolidColorBrush(original.Color);
            tb.BorderBrush = clone;

            // Each cycle runs 300 ms to red and 300 ms back. Two repeats give two flashes of about
            // 1.2 s in all, and AutoReverse leaves the original colour on the box at the end.
            var flash = new ColorAnimation
            {
                From = original.Color,
                To = Colors.Red,
                Duration = TimeSpan.FromMilliseconds(300),
                AutoReverse = true,
                RepeatBehavior = new RepeatBehavior(2)
            };

            clone.BeginAnimation(SolidColorBrush.ColorProperty, flash);
        }
    }
}
