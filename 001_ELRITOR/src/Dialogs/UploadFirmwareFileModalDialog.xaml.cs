/*
 * Works on the OperationFrimwareBase it is given, which is also the binding source, so a file
 * picked through ChooseFile_Click is handed to its UpdateVersions, and the upload later reads
 * filepathFirmWare and FileFirmWareName from it. Upload_Click picks the Func0x41 of the active
 * family, then writes the file and sends the update command inside a progress dialog. Only a
 * successful run closes the window with true.
 */
using ELRITOR.Model.HibiscusModels;
using Infrastructure.MemoryMaps.Func0x41;
using Microsoft.Win32;
using ModbusLib;
using System.IO;
using System.Windows;

namespace ELRITOR.Dialogs
{
    /// <summary>
    /// Shows the firmware package that will be written (the newest one beside the program, or one
    /// the user picks) with the versions inside it, sends it to the device of the open page and
    /// starts the update. True when the device took the package and the update command.
    /// </summary>
    public partial class UploadFirmwareFileModalDialog : Window
    {
        private readonly OperationFrimwareBase firmware;

        public UploadFirmwareFileModalDialog(OperationFrimwareBase firmware)
        {
            InitializeComponent();
            this.firmware = firmware;
            DataContext = firmware;
        }

        public static bool ShowUploadFirmware(OperationFrimwareBase firmware)
        {
            var dialog = new UploadFirmwareFileModalDialog(firmware) { Owner = Application.Current.MainWindow, WindowStartupLocation = WindowStartupLocation.CenterOwner };
            return dialog.ShowDialog() == true;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void ChooseFile_Click(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new OpenFileDialog { Filter = "SWU (*.swu)|*.swu" };
            if (openFileDialog.ShowDialog() == true)
            {
                firmware.UpdateVersions(openFileDialog.FileName);
            }
        }

        private void Upload_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(firmware.filepathFirmWare) || !File.Exists(firmware.filepathFirmWare))
            {
                ErrorModalDialog.ShowErrorMessage("Выберите файл прошивки");
                return;
            }
            // The DIN model is checked first; in every other case the Hibiscus model's function is
            // used, whether or not that model is active.
            UserFunc func = Model.ElritorDIN_Models.DeviceModel.GetActive()
                ? Model.ElritorDIN_Models.DeviceModel.GetInstans().MMElritorDINDevice.Func0x41
                : DeviceModel.GetInstans().MMHibiscus.Func0x41;

            ProgressWindowError result = DownloadingModalDialog.ShowProgressDialog("Подождите", "Загрузка файла прошивки в устройство", (updateProgress, checkCancel) =>
            {
                MB_ErrorCodes err;
                // The stream is closed before the update command is sent, so the file is not held
                // open during that call.
                using (FileStream stream = File.OpenRead(firmware.filepathFirmWare))
                {
                    err = func.WriteFile($"/FIRMWARE/{firmware.FileFirmWareName}", stream, updateProgress, checkCancel);
                }
                // A user abort returns -1 and skips the update command.
                if (err == MB_ErrorCodes.USER_ABORTED_REQUEST)
                    return -1;
                // The update command is sent only after the whole file was written without error.
                if (err == MB_ErrorCodes.NO_ERROR)
                    err = func.UpdateDeviceSoftware(UpdateCode.Altey);
                return (int)err;
            });

            if (result.Error == ProgressWindowErrorCode.Success)
            {
                DialogResult = true;
            }
            else if (result.Error > 0)
            {
                // Positive results are device error codes, cast back to MB_ErrorCodes for their
                // text; on any error the dialog stays open.
                ErrorModalDialog.ShowErrorMessage($"Произошла ошибка. \nКод ошибки: {MB_ErrorCodesExtensions.ToString((MB_ErrorCodes)result.Error)}");
            }
            else if (!string.IsNullOrEmpty(result.ErrorStr))
            {
                ErrorModalDialog.ShowErrorMessage(result.ErrorStr);
            }
        }
    }
}
