/*
 * Modal dialog that lets the user cancel, pick a .bin configuration file from the PC, or start a
 * new configuration for a chosen firmware version. The choice comes back as a FileConfiguration
 * whose dialogResultCode tells the caller which one was made, with path or version filled in to
 * match. Every handler closes with DialogResult = false, so callers must read the returned code
 * and not the ShowDialog result. If the window closes without one of these handlers running, the
 * result is null.
 */
using ELRITOR.Control;
using ELRITOR.Infrastructure.MemoryMaps.Func0x41.UserTypes;
using ELRITOR.Model.HibiscusModels;
using Helpers;
using Microsoft.Win32;
using ModbusLib;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ELRITOR.Dialogs
{
    /// <summary>
    /// Each constructor fills only the field that goes with its code; the other string stays "".
    /// </summary>
    public class FileConfiguration
    {
        public string path = "";
        public string version = "";
        public DialogResultCode dialogResultCode =  DialogResultCode.Cancel;
        public FileConfiguration(DialogResultCode dialogResultCode)
        {
            this.dialogResultCode = dialogResultCode;
        }
        public FileConfiguration(string path, DialogResultCode dialogResultCode)
        {
            this.path = path;
            this.dialogResultCode = dialogResultCode;
        }
        public FileConfiguration(DialogResultCode dialogResultCode, string version)
        {
            
            this.version = version;
            this.dialogResultCode = dialogResultCode;
        }
        public FileConfiguration()
        {
        }
    }
    /// <summary>
    /// Логика взаимодействия для ChooseFileConfigurationModalDialog.xaml
    /// </summary>
    public partial class ChooseFileConfigurationModalDialog : Window
    {
        string path;
        FileConfiguration fileConfiguration;
        public ChooseFileConfigurationModalDialog()
        {
            InitializeComponent();
            DataContext = this;
            // The firmware versions a new configuration can be made for, written the way the
            // device model reads them back (VersionPo.ParseVerFromString).
            ComboVersion.ItemsSource = new[] { "≤2.0.9", "≥2.0.10", "≥2.0.16", "≥2.0.17" };

        }
        /// <summary>
        /// The bool from ShowDialog is not used; the handler that closed the window has already
        /// stored the outcome in fileConfiguration.
        /// </summary>
        public FileConfiguration ShowDialogModal()
        {

            ShowDialog();
            return fileConfiguration;

        }
        public static FileConfiguration ShowChooseConfigModal(bool showVersionSelector = true)
        {
            var file = new FileConfiguration();
            var window = new ChooseFileConfigurationModalDialog();
            window.Owner = Application.Current.MainWindow;
            if (!showVersionSelector)
            {
                // With the version panel hidden, "create new" is accepted without a version.
                window.VersionPanel.Visibility = Visibility.Hidden;
            }

            return window.ShowDialogModal();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            fileConfiguration = new FileConfiguration(DialogResultCode.Cancel);
            DialogResult = false;
        }


        
        private void DownloadFromPCBtnClick(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "BIN (*.bin)|*.bin";
            // If the file picker is cancelled, nothing is stored and this dialog stays open.
            if (openFileDialog.ShowDialog() == true)
            {
                fileConfiguration = new FileConfiguration(openFileDialog.FileName, DialogResultCode.ChooseFromPC);
                DialogResult = false;
            }
        }


        private void CreateNewConfigBtnClick(object sender, RoutedEventArgs e)
        {
            if (ComboVersion.SelectedIndex != -1 || VersionPanel.Visibility != Visibility.Visible)
            {
                // Empty when the version panel is hidden and nothing was selected.
                var chosenVersion = ComboVersion.SelectedValue?.ToString() ?? "";
                fileConfiguration = new FileConfiguration(DialogResultCode.NewFile, chosenVersion);
                DialogResult = false;
            }
            else
            {
                // A red border marks the missing version and the dialog stays open.
                ComboVersion.BorderBrush = Brushes.Red;
            }
        }
    }
}
