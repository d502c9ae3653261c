/*
 * Lists the configuration backups kept on a device and saves a chosen one to a local .bin file.
 * ShowBackUpConfigsModal asks the IDeviceModel for the full list and opens the window only on
 * NO_ERROR; otherwise it shows the error code. The download command takes the clicked item and
 * uses its list position plus one as the file number. It asks for a save path and reads the device
 * file under a progress dialog. It then reports the outcome and writes any bytes it received.
 */
using ELRITOR.Command;
using ELRITOR.Helpers;
using ELRITOR.Infrastructure.MemoryMaps.Func0x41.UserTypes;
using ELRITOR.Model.BaseModels;
using Microsoft.Win32;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Input;
using ModbusLib;

namespace ELRITOR.Dialogs
{
    /// <summary>
    /// Логика взаимодействия для ShowBackUpConfigs.xaml
    /// </summary>
    public partial class ShowBackUpConfigs : Window
    {
        /// <summary>
        /// Set by ShowBackUpConfigsModal before the window is shown; the download reads it.
        /// </summary>
        public IDeviceModel model;
        private string path;
        private FileConfiguration fileConfiguration;
        public ObservableCollection<BackUpConfig> BackUpConfigs { get; set; } = new ObservableCollection<BackUpConfig>();

        public ICommand DownloadPickedConfigCommand { get; set; }
        public ShowBackUpConfigs()
        {
            InitializeComponent();
            DownloadPickedConfigCommand = new LambdaCommand(OnDownloadPickedConfigCommandExecuted);
            DataContext = this;

        }

        private void OnDownloadPickedConfigCommandExecuted(object parameter)
        {
            if (parameter is BackUpConfig backUpConfig)
            {
                // File numbers start at 1: the first row in the list reads 0001 and the third
                // reads 0003. A row that is not in the list gives 0.
                int index = BackUpConfigs.IndexOf(backUpConfig) + 1;
                SaveFileDialog saveFileDialog = new SaveFileDialog()
                {
                    Filter = "Cfg (*.bin*)|*.bin*"
                };
                if (saveFileDialog.ShowDialog() == true)
                {
                    string fileName = saveFileDialog.FileName;
                    // The check ignores case, so "a.BIN" is kept as it is and "a" becomes "a.bin".
                    if (!fileName.ToLower().EndsWith(".bin"))
                    {
                        fileName += ".bin";
                    }
                    ProgressWindowError res = new ProgressWindowError(ProgressWindowErrorCode.Success, "");
                    byte[] fileBytes = new byte[0];
                    res = DownloadConfigurationFile(out fileBytes,index);
                    // A negative code covers cancel (mapped to -1 below) and other failures; the
                    // dialog stays open over the family page and nothing is written.
                    if (res.Error < 0)
                    {
                        if(!string.IsNullOrEmpty(res.ErrorStr))
                        {
                            ErrorModalDialog.ShowErrorMessage(res.ErrorStr);
                        }
                        return;
                    }
                    if (res.Error == ProgressWindowErrorCode.Success)
                    {
                        ErrorModalDialog.ShowErrorMessage("Успешно!");
                    }
                    else
                    {
                        // A positive result is the Modbus error code that the worker returned.
                        ErrorModalDialog.ShowErrorMessage($"Произошла ошибка. \nКод ошибки: {MB_ErrorCodesExtensions.ToString((MB_ErrorCodes)res.Error)}");
                    }

                    // Bytes that came back are saved even when a positive Modbus error was
                    // reported. An empty result writes no file.
                    if (fileBytes.Length != 0)
                    {
                        File.WriteAllBytes(fileName, fileBytes);
                    }

                }

            }
        }


        /// <summary>
		/// Сохраняет конфигурацию устройства в файл с расширением .bin.
		/// </summary>
		private ProgressWindowError DownloadConfigurationFile(out byte[] file, int index)
        {
            byte[] projectFile = null;
            ProgressWindowError res = DownloadingModalDialog.ShowProgressDialog("Подождите", "Скачивание архивного файла конфигурации из устройства",
                (updateProgress, checkCancel) =>
                {
                    // The file name is the index in four digits, e.g. index 3 gives "/BackupCfg/0003.bin"
                    // and index 12 "/BackupCfg/0012.bin".
                    MB_ErrorCodes result = model.ReadFile("/BackupCfg/" + index.ToString("D4") + ".bin", out projectFile, updateProgress, checkCancel);
                    // Cancel is mapped to -1 so that the caller's negative branch handles it.
                    // Every other Modbus code passes through as its integer value.
                    if (result == MB_ErrorCodes.USER_ABORTED_REQUEST)
                        return -1;

                    return (int)result;
                });

            // projectFile is set inside the progress worker and is copied out only after the
            // dialog returns.
            file = projectFile;
            return res;
        }

        /// <summary>
        /// Nothing is shown if the list request fails, and the window then never opens.
        /// </summary>
        public static void ShowBackUpConfigsModal(IDeviceModel model)
        {
            ShowBackUpConfigs dialog = new ShowBackUpConfigs() { Owner = Application.Current.MainWindow, WindowStartupLocation = WindowStartupLocation.CenterOwner };
            dialog.model = model;
            ObservableCollection<BackUpConfig> backUpConfigs;
            var res = dialog.model.GetFullListOfBackUps(out backUpConfigs);
            if (res == MB_ErrorCodes.NO_ERROR)
            {
                dialog.BackUpConfigs.AddRange(backUpConfigs);
                dialog.ShowDialog();
            }
            else
            {
                ErrorModalDialog.ShowErrorMessage($"Произошла ошибка. \nКод ошибки: {MB_ErrorCodesExtensions.ToString(res)}");
            }
        }


        /// <summary>
        /// Closing through this button gives DialogResult false.
        /// </summary>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            fileConfiguration = new FileConfiguration(DialogResultCode.Cancel);
            this.DialogResult = false;
        }
    }
}
