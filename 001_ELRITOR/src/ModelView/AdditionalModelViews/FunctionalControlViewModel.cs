/*
 * Drives the functional-check screen for the extension module's discrete and analog channels and
 * its service actions. SetupFKIK wraps each output and input from the shared model's DOutExt0,
 * AInpExt0 and AOutExt0 in FKIK row objects, then ReadInfoFKIK fills the analog rows from the
 * device using 1-based channel numbers. Commands are enabled only while IsAdmin is true;
 * Model_AccessChanged sets it at access level 3 and clears it otherwise, and a FKIK state change
 * to true also clears it and rebuilds the rows. Writes go through model.MMExtensionModule and stop
 * at the first non-zero MB_ErrorCodes result.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using ELRITOR.Command;
using ELRITOR.Dialogs;
using ELRITOR.Model;
using ELRITOR.Model.AdditionalModels;
using DeviceConfiguration.Sections;
using ModbusLib;

namespace ELRITOR.ModelView.AdditionalModelViews
{
    public class FunctionalControlViewModel : Notifier
    {
        /// <summary>
        /// Gates every command's CanExecute in this class.
        /// </summary>
        private bool isAdmin = false;

        #region DeviceConnection

        public DeviceModel model => DeviceModel.GetInstans();

        #endregion DeviceConnection

        public DInpExt DInpExt => model.DInpExt0;

        public DOutExt DOutExt => model.DOutExt0;

        public AInpExt AInpExt => model.AInpExt0;

        public AOutExt AOutExt => model.AOutExt0;

        public bool IsAdmin
        {
            get => isAdmin;
            set
            {
                isAdmin = value;
                NotifyPropertyChanged(nameof(IsAdmin));
            }
        }

        /// <summary>
        /// Records only what this view model last asked for, and changes only when the device
        /// returns 0. After a failed start or stop, the next click retries the same action.
        /// </summary>
        private bool isAutoTestOn = false;

        public ICommand StartStopAutoTestDiodCommand { get; set; }

        public bool CanStartStopAutoTestDiodCommandExecute(object p)
        {
            return (IsAdmin);
        }

        public void OnStartStopAutoTestDiodCommandExecuted(object p)
        {
            if (isAutoTestOn)
            {
                var error = model.MMExtensionModule.StopAutoTestDiods();
                if (error == 0)
                {
                    isAutoTestOn = false;
                }
                else
                {
                    ErrorModalDialog.ShowErrorMessage("Произошла ошибка - " + MB_ErrorCodesExtensions.ToString(error));
                }
            }
            else
            {
                var error = model.MMExtensionModule.StartAutoTestDiods();
                if (error == 0)
                {
                    isAutoTestOn = true;
                }
                else
                {
                    ErrorModalDialog.ShowErrorMessage("Произошла ошибка - " + MB_ErrorCodesExtensions.ToString(error));
                }
            }
        }

        /// <summary>
        /// Runs the clear inside an indeterminate progress dialog and returns the dialog's result.
        /// The model's IsShouldStopForTime is held true for the whole dialog and reset afterwards.
        /// </summary>
        public ProgressWindowError ClearEMMCExt()
        {
            int timeUpdate = 1;
            model.IsShouldStopForTime = true;
            ProgressWindowError res = DownloadingModalDialog.ShowIndeterminateProgressDialog("Подождите", "Идет очистка EMMC доп модуля", (checkCancel) =>
            {
                model.MMExtensionModule.GetStateExtModuleEMMC(out bool isNeedToAskAgain);
                // If the module already reports the flag before clearing, the user is told and the
                // work returns -1 without sending a clear.
                if (isNeedToAskAgain) { ErrorModalDialog.ShowErrorMessage("Память EMMC бокового модуля была недавно очиищена"); return -1; }

                Stopwatch stopWatch = new Stopwatch();
                var error = model.MMExtensionModule.ClearEMMCExtModule();
                if (error != 0) { return -2; }

                // Waits five seconds after the clear request before polling the module state.
                Thread.Sleep(5000);
                stopWatch.Start();


                // Polls until a read succeeds with the flag set, then returns 0. The timeout is 1
                // × 60 × 1100 = 66000 ms counted from after the five-second wait, and it returns
                // -2.
                do
                {
                    error = model.MMExtensionModule.GetStateExtModuleEMMC(out isNeedToAskAgain);

                    if (stopWatch.ElapsedMilliseconds >= timeUpdate * 60 * 1100) { return -2; }
                } while (error != 0 || !isNeedToAskAgain);

                return (int)error;
            });
            model.IsShouldStopForTime = false;
            return res;
        }

        public ICommand ClearEMMCExtModuleCommand { get; set; }

        public bool CanClearEMMCExtModuleCommandExecute(object p)
        {
            return (IsAdmin);
        }

        public void OnClearEMMCExtModuleCommandExecuted(object p)
        {
            // The completion message is shown only when the device confirmed the clear.
            if (ClearEMMCExt().Error == ProgressWindowErrorCode.Success)
            {
                ErrorModalDialog.ShowErrorMessage("Очистка EMMC доп модуля завершена");
            }
        }

        /// <summary>
        /// Rebuilt by SetupFKIK from the model's channel lists; WriteToDevice and
        /// WriteAnalogParametersToDevice send these rows.
        /// </summary>
        public ObservableCollection<FKIKDOutputs> FKIKDOutputs { get; set; } = new ObservableCollection<FKIKDOutputs>();

        public ObservableCollection<FKIKAInputs> FKIKAInputs { get; set; } = new ObservableCollection<FKIKAInputs>();

        public ObservableCollection<FKIKAOutput> FKIKAOutputs { get; set; } = new ObservableCollection<FKIKAOutput>();

        /// <summary>
        /// SetupFKIK runs before the event handlers are attached and already reads the analog rows
        /// from the device when online.
        /// </summary>
        public FunctionalControlViewModel()
        {
            SetupFKIK();
            model.AccessChanged += Model_AccessChanged;
            model.StateFkikChanged += Model_StateFkikChanged;
            StartStopAutoTestDiodCommand = new LambdaCommand(OnStartStopAutoTestDiodCommandExecuted, CanStartStopAutoTestDiodCommandExecute);
            ClearEMMCExtModuleCommand = new LambdaCommand(OnClearEMMCExtModuleCommandExecuted, CanClearEMMCExtModuleCommandExecute);
            WriteAnalogParametersToDeviceCommand = new LambdaCommand(OnWriteAnalogParametersToDeviceCommandExecuted, CanWriteAnalogParametersToDeviceCommandExecute);
        }

        #region FKIK

        private void Model_StateFkikChanged(bool fkikState)
        {
            // Only a state of true rebuilds the rows and revokes admin; false is ignored.
            if (fkikState == true)
            {
                IsAdmin = false;
                SetupFKIK();
            }
        }

        private void Model_AccessChanged()
        {
            if (model.AccessLevel == 3)
            {
                IsAdmin = true;
                ReadInfoFKIK();
            }
            else
            {
                IsAdmin = false;
            }
        }

        public void SetupFKIK()
        {
            // Runs on the UI thread because the collections are bound. Each row wraps the same
            // channel object held by the model rather than a copy.
            Application.Current.Dispatcher.Invoke(() =>
            {
                FKIKDOutputs.Clear();
                foreach (var DOutput in DOutExt.DOutputs)
                {
                    FKIKDOutputs.Add(new FKIKDOutputs { DOutput = DOutput });
                }

                FKIKAInputs.Clear();
                foreach (var aInput in AInpExt.AInputs)
                {
                    FKIKAInputs.Add(new FKIKAInputs { AInput = aInput });
                }

                FKIKAOutputs.Clear();
                foreach (var aOutput in AOutExt.AOutputs)
                {
                    FKIKAOutputs.Add(new FKIKAOutput { AOutput = aOutput });
                }
            });

            // Called after Invoke returns, so the device reads run on the caller's thread and fill
            // the rows already added.
            ReadInfoFKIK();
        }

        public void ReadInfoFKIK()
        {
            // Row index i maps to device channel i + 1, so row 0 is channel 1. Discrete outputs
            // are not read back here.
            if (!model.IsOffline)
            {
                for (int i = 0; i < FKIKAInputs.Count; i++)
                {
                    model.MMExtensionModule.ReadFKIKAInputs(FKIKAInputs[i], i + 1);
                }

                for (int i = 0; i < FKIKAOutputs.Count; i++)
                {
                    model.MMExtensionModule.ReadFKIKAOuput(FKIKAOutputs[i], i + 1);
                }
            }
        }

        public ICommand WriteAnalogParametersToDeviceCommand { get; set; }

        public bool CanWriteAnalogParametersToDeviceCommandExecute(object p)
        {
            return (IsAdmin);
        }

        public void OnWriteAnalogParametersToDeviceCommandExecuted(object p)
        {
            var error = WriteAnalogParametersToDevice();

            if (error == 0)
            {
                ErrorModalDialog.ShowErrorMessage("Успешно!");

                ReadInfoFKIK();
            }
            else
            {
                ErrorModalDialog.ShowErrorMessage("Произошла ошибка, код ошибки - " + MB_ErrorCodesExtensions.ToString(error));
            }
        }

        /// <summary>
        /// Writes inputs, then outputs, then calls ApplyCalibrationInFlashMemory, so the flash
        /// apply only happens after both writes return 0. Offline, it returns 0 without writing
        /// anything.
        /// </summary>
        public MB_ErrorCodes WriteAnalogParametersToDevice()
        {
            MB_ErrorCodes error = 0;
            if (!model.IsOffline)
            {
                error = model.MMExtensionModule.WriteFKIKAInputs(FKIKAInputs);

                if (error != 0)
                    return error;

                error = model.MMExtensionModule.WriteFKIKAOutput(FKIKAOutputs);

                if (error != 0)
                    return error;

                error = model.MMExtensionModule.ApplyCalibrationInFlashMemory();
            }
            return error;
        }

        public void WriteAnalogOutputsToDevice()
        {
            if (!model.IsOffline)
            {
            }
        }

        /// <summary>
        /// Sends only the discrete-output rows; an error is shown and ends the method.
        /// </summary>
        public void WriteToDevice()
        {
            if (!model.IsOffline)
            {
                // The analog values are read back only after the discrete write succeeds.
                var error = model.MMExtensionModule.WriteFKIKDOutputs(FKIKDOutputs);
                if (error != 0)
                {
                    ErrorModalDialog.ShowErrorMessage("Произошла ошибка, код ошибки - " + MB_ErrorCodesExtensions.ToString(error));
                    return;
                }
                ReadInfoFKIK();
            }
        }

        #endregion FKIK
    }
}
