using ELRITOR.Command;
using ELRITOR.Dialogs;
using ELRITOR.Model;
using ELRITOR.Model.BaseModels;
using ELRITOR.Model.ElritorDIN_Models;
using ELRITOR.View;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using ELRITOR.Infrastructure;
using ELRITOR.Infrastructure.MemoryMaps.Func0x41.UserTypes;
using static ELRITOR.Model.ElritorDIN_Models.DeviceModel;

namespace ELRITOR.ModelView.ElritorDINViewModels
{
    class ElritorDIN_ViewModel : Notifier
	{
		private string connectionText = $"Канал подключения: Offline";

		#region Properties

		#region Binding Properties
		private string version;
		public string Version
		{
			get => version;
			set
			{
				version = value;
				NotifyPropertyChanged();
			}
		}
		private string selectedSettingsPage;

		public string SelectedSettingsPage
		{
			get => selectedSettingsPage;
			set
			{
				selectedSettingsPage = value;
				NotifyPropertyChanged();
			}
		}

		private string selectedModulePage;
		public string SelectedModulePage
		{
			get => selectedModulePage;
			set
			{
				selectedModulePage = value;
				NotifyPropertyChanged();
			}
		}


		public ICommand LoadPageCommand { get; }

        private void OnLoadPageCommandExecuted(object p)
        {
            // Модель и представление работают в двух режимах: подключён и не подключён

            if (model.IsOffline)
			{
				// offline - пробуем выбрать конфиг с компьютера или сгенерировать базовый
				var fileConfiguration = ChooseFileConfigurationModalDialog.ShowChooseConfigModal();
				// A null result means the dialog was closed without a choice, which is treated
				// like Cancel: go back to the main menu.
				if (fileConfiguration == null)
				{
					((MainWindow)Application.Current.MainWindow)?.ReturnToMain();
					return;
				}

				switch (fileConfiguration.dialogResultCode)
				{
					case DialogResultCode.NewFile:
						model.GenerateTestConfig();
						break;

					case DialogResultCode.ChooseFromPC:
						var path = fileConfiguration.path;
						var fileConfig = File.ReadAllBytes(path); //Файл конфигурации
						// A rejected file sends the user back to the main menu here. The import
						// command below only returns and keeps the current config.
						if (!ConfigFileImport.IsAccepted(fileConfig, DeviceConfiguration.ConfigFileKind.ElritorDIN)) //вызываем диалог, если файл не подходит
						{
							((MainWindow)Application.Current.MainWindow)?.ReturnToMain();
							return;
						}

						//загружаем конфиг, полученный с компьютера
						model.ParseConfig(fileConfig);
                        //присваиваем имя полученного с комп файла конфигурации
                        model.Header.ProjectName = Path.GetFileName(path);
						break;

					case DialogResultCode.Cancel:
						// Возвращаемся в главное меню
						((MainWindow)Application.Current.MainWindow)?.ReturnToMain();
						return;

					default:
						return;
				}
			}

			// Once a config has been loaded in this session, returning to the page does not read
			// the device again. Offline mode also stops here when IsConfigLoadedInSession is set
			// by the offline branch; otherwise it goes on into the device download below.
			if (model.IsConfigLoadedInSession)
				return;

			// online - пробуем загрузить конфиг из устройства
			var downloadResult = DownloadConfigurationFile(out var file); // ProgressWindowError - класс, содержит код ошибки и строку с описанием ошибки


            // Negative means the progress dialog was cancelled, since a cancelled read (USER_ABORTED_REQUEST) is mapped to
            // -1 in DownloadConfigurationFile. Zero is success; any positive value is a ModbusLib
            // error code offered for retry.
            if ((int)downloadResult.Error < 0) //-1 значит нажали "отмена" в модалке
            {
				if (!string.IsNullOrEmpty(downloadResult.ErrorStr))
				{
					//если строка не пустая - значит показать сообщение ошибки
					ErrorModalDialog.ShowErrorMessage(downloadResult.ErrorStr);
				}
            }
            else if (downloadResult.Error == ProgressWindowErrorCode.Success)
            {
                model.FileConfigurationFromDevice = file;
                model.ParseConfig(file);
                return;
            }
            else
			{
				var res = downloadResult.Error;
                var isRepeat = ErrorModalDialog.ShowYesNoMessage($"Произошла ошибка. \nКод ошибки: " +
                                                                 $"{res.ToString()}" + 
                                                                 $"\nПовторить чтение файла конфигурации?", "Да", "Нет");
                if (isRepeat)
                {
                    // A retry calls this handler again from the top, so each repeated failure adds
                    // one stack frame. In offline mode the file dialog would be shown again as
                    // well.
                    OnLoadPageCommandExecuted(p);
                }
            }
        }
		
		private ProgressWindowError DownloadConfigurationFile(out byte[] file)
		{
			byte[] projectFile = null;
			var res = DownloadingModalDialog.ShowProgressDialog("Подождите", "Скачивание файла конфигурации из устройства", // Первая кружка на прогрессбаре
				(updateProgress, checkCancel) => // Вторая кружка на прогрессбаре
				{
					var readResult = model.MMElritorDINDevice.Func0x41.ReadFile("/s/cfg.bin", out projectFile, updateProgress, checkCancel);
					// USER_ABORTED_REQUEST is folded into -1 so callers can tell a user cancel (negative)
					// apart from a real error code (positive).
					return (readResult == ModbusLib.MB_ErrorCodes.USER_ABORTED_REQUEST) ? -1 : (int)readResult; // Возвращает код ошибки (0 - ошибок нет)
				});

			// projectFile is assigned inside the lambda, so it is read only after
			// ShowProgressDialog returns. It stays null if the read never produced a file.
			file = projectFile; // Содержит файл
			return res;
		}







		public ICommand UnloadPageCommand { get; }
		private bool CanUnloadPageCommandExecute(object p) => true;
		private void OnUnloadPageCommandExecuted(object p)
		{
		}










        public ICommand SaveFileToPc { get; }
        /// <summary>Записываем файл конфигурации в ПК</summary>
        private void OnSaveFileToPc(object p)
        {
            var save = new Microsoft.Win32.SaveFileDialog
            {
                Filter = "Cfg (*.bin*)|*.bin*"
            };
            save.FileName = model.Header.ProjectName;
            // The ".bin" check is case sensitive and matches anywhere in the name. A name such as
            // "a.BIN" still gets ".bin" added to it.
            if (!model.Header.ProjectName.Contains(".bin"))
                save.FileName += ".bin";
            var result = save.ShowDialog();
            // ShowDialog returns bool?; both Cancel and null mean nothing is written.
            if (result != true) return;
            //Запускаем обновление данных 
            var file = model.ToByteArray(false);
            // A null result from ToByteArray aborts the save without any message.
            if (file == null) return;
            //Сохраняем файл
            var path = save.FileName;
            // The filter "*.bin*" lets the user pick names like "x.bin1", so the extension is
            // enforced again after the dialog.
            if (!path.ToLower().EndsWith(".bin"))
                path += ".bin";
            File.WriteAllBytes(path, file);
        }






		public ICommand ShowBackUpConfigsCommand { get; } // Резервный файл конфигурации. По сути - окно с переключателем resore по умолчанию
		private bool CanShowBackUpConfigsCommandExecute(object p) => model.HasLiveConnection;
		private void OnShowBackUpConfigsCommandExecuted(object p)
		{
			ShowBackUpConfigs.ShowBackUpConfigsModal(model);
		}






        public ICommand UploadConfigCommand { get; }
		private bool CanUploadConfigCommandExecute(object p) => model.HasLiveConnection;
        private void OnUploadConfigCommandExecuted(object p)
        {


            var worker = model.UploadConfigurationFile();
			if (worker != null)
			{
				//запущен процесс записи файла - проверим ошибки
				model.CheckErrors(worker, true);
			}
        }

		/// <summary>Команда импорта файла конфигурации с ПК</summary>
		public ICommand ImportConfigFile { get; }


        private void OnImportConfigFileExecuted(object p)
        {
            Microsoft.Win32.OpenFileDialog get = new Microsoft.Win32.OpenFileDialog();
            get.Filter = "BIN (*.bin)|*.bin";
            var result = get.ShowDialog();
            if (result == true)
            {
                var fileConfiguration = new FileConfiguration(get.FileName, DialogResultCode.ChooseFromPC);
                var path = fileConfiguration.path;
                var fileConfig = File.ReadAllBytes(path); //Файл конфигурации
                if (!ConfigFileImport.IsAccepted(fileConfig, DeviceConfiguration.ConfigFileKind.ElritorDIN)) //вызываем диалог, если файл не подходит
                    return;
                //загружаем конфиг, полученный с компьютера
                model.ParseConfig(fileConfig);
                //присваиваем имя полученного с комп файла конфигурации
                model.Header.ProjectName = Path.GetFileName(path);
            }
        }





		public ICommand AuthorizaionCommand { get; set; }

		private bool CanAuthorizaionCommandExecute(object p) => model.HasLiveConnection;
		private void OnAuthorizaionCommandExecuted(object p)
		{
			AuthorizationPage.ShowDialogAuthorization(model); // Окно авторизации
		}





		public ICommand DeauthorizaionCommand { get; set; }

		private bool CanDeauthorizaionCommandExecute(object p) => model.HasLiveConnection;
		private void OnDeauthorizaionCommandExecuted(object p)
		{
			// Logout is done by sending an empty login and password for the session. The answer is
			// not checked.
			model.MMElritorDINDevice.EnterPasswordForSession("", "", out AnswerForEnterPass answer);
		}









		/* Доступ к Settings */


		public DeviceModel model { get => DeviceModel.GetInstans(); }

        #endregion Binding Properties

        #region Setting pages

        public Visibility SettingsIecTabVisibility
        {
            get
            {
                // The IEC and RS485 tabs use the same rule: both are hidden only for an RS485
                // connection.
                if (model.TypeConnBaseValue != (byte)DeviceModel.TypeConn.RS485)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
                
        }

        public Visibility SettingsRs485TabVisibility
        {
            get
            {
                if (model.TypeConnBaseValue != (byte)DeviceModel.TypeConn.RS485)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public Visibility SettingsEthernetTabVisibility
        {
            get
            {
                // This depends on the enum order of TypeConn: every value at or above EthernetMms
                // counts as Ethernet.
                if (model.TypeConnBaseValue < (byte)DeviceModel.TypeConn.EthernetMms)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        public Visibility Settings61850TabVisibility
        {
            get
            {
                // The 61850 tab is shown only for the IEC101 connection type.
                if (model.TypeConnBaseValue != (byte)DeviceModel.TypeConn.IEC101)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }


        void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The four tab visibilities are computed from TypeConnBaseValue and store no field of
            // their own. They must be raised again here, or the bindings keep the old tabs.
            if (e.PropertyName == "TypeConnBaseValue")
            {
                NotifyPropertyChanged("SettingsIecTabVisibility");
                NotifyPropertyChanged("SettingsRs485TabVisibility");
                NotifyPropertyChanged("SettingsEthernetTabVisibility");
                NotifyPropertyChanged("Settings61850TabVisibility");
            }
        }

        #endregion Setting pages

        #endregion

        #region Functions

        public bool CheckCrcFile(byte[] file)
		{
			return false;
		}

		#endregion

		#region Construct
		public ElritorDIN_ViewModel()
		{
			LoadPageCommand = new LambdaCommand(OnLoadPageCommandExecuted);
            

			UnloadPageCommand = new LambdaCommand(OnUnloadPageCommandExecuted, CanUnloadPageCommandExecute);
			AuthorizaionCommand = new LambdaCommand(OnAuthorizaionCommandExecuted, CanAuthorizaionCommandExecute);
			DeauthorizaionCommand = new LambdaCommand(OnDeauthorizaionCommandExecuted, CanDeauthorizaionCommandExecute);
			UploadConfigCommand = new LambdaCommand(OnUploadConfigCommandExecuted, CanUploadConfigCommandExecute);
			ImportConfigFile = new LambdaCommand(OnImportConfigFileExecuted);
			SaveFileToPc = new LambdaCommand(OnSaveFileToPc);
			ShowBackUpConfigsCommand = new LambdaCommand(OnShowBackUpConfigsCommandExecuted, CanShowBackUpConfigsCommandExecute);
			ConnectionText = $"Канал подключения: Offline";

			model.ParseConfigComplete += Model_ParseConfigComplete;
			model.ChangeConnText += Model_ChangeConnText;
			model.ConnectionRestored += Model_ConnectionRestored;
			model.PropertyChanged += OnModelPropertyChanged;

			// Version stays null when the assembly has no informational version attribute.
			var version = Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyInformationalVersionAttribute), false) as AssemblyInformationalVersionAttribute;
			if (version != null) Version = version.InformationalVersion;
		}

        #endregion

        private void Model_ChangeConnText(string obj)
        {
            ConnectionText = obj;
        }

		private void Model_ConnectionRestored()
		{
            // CanExecute of the device commands depends on HasLiveConnection. WPF does not requery
            // it by itself when the connection comes back, so the buttons would stay disabled
            // until some input event. The event comes from the poll thread, and the requery only
            // acts on the UI thread.
            Application.Current?.Dispatcher.BeginInvoke(new Action(CommandManager.InvalidateRequerySuggested));
        }

        public string ConnectionText
		{
			get => connectionText;
			set
			{
				connectionText = value;
				NotifyPropertyChanged();
			}
		}


		private void Model_ParseConfigComplete()
		{
			// Unsubscribe before subscribing because this handler runs after every parse, and each
			// load or import parses again. Without the removal each parse would add one more
			// handler and every bottom line message would be shown several times.
			model.SendMsgToBottomLine -= Model_SendMsgToBottomLine;
			model.SendMsgToBottomLine += Model_SendMsgToBottomLine;

			// The connection text is read from the device only when online. Offline it keeps the
			// "Offline" text set in the constructor.
			if (!model.IsOffline)
				model.UpdateConnectionTextFromDevice();
		}

		#region BottomLine

		private string textMsg = "";
		public string TextMsg
		{
			get => textMsg;
			set
			{
				textMsg = value;
				NotifyPropertyChanged();
			}
		}

		private Visibility visibilityTextMsg = Visibility.Collapsed;
		public Visibility VisibilityTextMsg
		{
			get => visibilityTextMsg;
			set
			{
				visibilityTextMsg = value;
				NotifyPropertyChanged();
			}
		}

		private Brush colorGrid = (SolidColorBrush)new BrushConverter().ConvertFromString("#907FFF9B");
		public Brush ColorGrid
		{
			get => colorGrid;
			set
			{
				colorGrid = value;
				NotifyPropertyChanged();
			}
		}

		private int bottomLineMsgId;

		private async void Model_SendMsgToBottomLine(string str, bool isDefault, ColorBottomLine res)
		{
			switch (res)
			{
				case ColorBottomLine.Success:
					ColorGrid= (SolidColorBrush)new BrushConverter().ConvertFromString("#907FFF9B");
					if (isDefault)
					{
						// With isDefault set, str is a setting name placed inside a fixed "applied
						// successfully" sentence. Otherwise str is shown as it is.
						TextMsg = "Уставка " + str + " успешно применена";
					}
					else
					{
						TextMsg = str;
					}

					break;
				case ColorBottomLine.Error:
					ColorGrid = (SolidColorBrush)new BrushConverter().ConvertFromString("#98FF6B6B");
					TextMsg = "Произошла ошибка - " + str;
					break;
				case ColorBottomLine.Warning:
					ColorGrid = (SolidColorBrush)new BrushConverter().ConvertFromString("#98FFF97F");
					TextMsg = str;
					break;

			}
			// Only the Visibility flips run on a pool thread; the message text and color are set
			// before, on the calling thread. Success stays visible 2500 ms, Error and Warning 5000
			// ms. A second message within that window does not cancel the first delay, but only
			// the timer of the latest message hides the line.
			var msgId = System.Threading.Interlocked.Increment(ref bottomLineMsgId);
			await Task.Run(async () =>
			{
				VisibilityTextMsg = Visibility.Visible;
				if (res == ColorBottomLine.Success)
					await Task.Delay(2500);
				else
					await Task.Delay(5000);
				if (msgId == System.Threading.Volatile.Read(ref bottomLineMsgId))
					VisibilityTextMsg = Visibility.Collapsed;
			});

		}







		#endregion BottomLine
	}

	public class NameAndID
	{
		public string DisplayName { get; set; }
		public uint Id { get; set; }
	}
}
